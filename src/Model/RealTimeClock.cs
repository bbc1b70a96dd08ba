/*
 * Holds the simulated real-time clock's weekday, hour and minute, all stored in the engine, with
 * pending fields for editing. pushPendingChanges writes the day, hour and minute and then resets
 * the engine alarm. discardPendingChanges copies the engine values into the pending fields and
 * refreshes the displayed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PLCSim.Utils;

namespace PLCSim.Model
{
    public class RealTimeClock : PlcObject
    {
        public string PendingDay { get; set; }
        public int PendingHour { get; set; }
        public int PendingMinute { get; set; }

        public List<string> AvailableDays { get; set; }

        public int DayNumeric 
        {
            get => PlcEngine.plcDllGetRTCWeekDay();

            set
            {
                // Cast to byte, so only the low byte of the value is stored.
                PlcEngine.plcDllSetRTCWeekDay((byte)value);

                updateProperty("DayNumeric");
                updateProperty("Day");
            }
        }

        public string Day
        {
            get => PlcConstants.alarmDaysDictionary.GetValueOrDefault(DayNumeric);

            // An unmatched name yields key 0, which is outside the 1 to 7 range listed in
            // AvailableDays.
            set => DayNumeric = PlcConstants.alarmDaysDictionary.Where(x => x.Value.Equals(value)).FirstOrDefault().Key;
        }

        public int Hour
        {
            get => PlcEngine.plcDllGetRTCHour();

            set
            {
                PlcEngine.plcDllSetRTCHour((byte)value);

                updateProperty("Hour");
            }
        }

        public int Minute
        {
            get => PlcEngine.plcDllGetRTCMin();

            set
            {
                PlcEngine.plcDllSetRTCMin((byte)value);

                updateProperty("Minute");
            }
        }

        public override void pushPendingChanges()
        {
            Day = PendingDay;
            Hour = PendingHour;
            Minute = PendingMinute;

            PlcEngine.plcDllAlarmReset();
        }

        public override void discardPendingChanges()
        {
            PendingDay = Day;
            PendingHour = Hour;
            PendingMinute = Minute;

            updateConfigurationData();
        }

        public override void updateConfigurationData()
        {
            updateProperty("Day");
            updateProperty("Hour");
            updateProperty("Minute");
        }

        public RealTimeClock() 
        {
            // Sets the engine clock to day code 1 at 00:00 before the pending fields are loaded
            // from it.
            DayNumeric = 1;
            Hour = 0;
            Minute = 0;

            AvailableDays = new List<string>();

            for (int i = 1; i <= 7; i++)
                AvailableDays.Add(PlcConstants.alarmDaysDictionary.GetValueOrDefault(i));

            discardPendingChanges();
        }
    }


}
