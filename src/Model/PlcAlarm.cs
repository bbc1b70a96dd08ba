/*
 * Mirrors one alarm's on and off schedule held in PlcEngine as bindable properties, plus pending
 * fields that an editor fills before committing. Each day, hour and minute getter reads the
 * engine, and each setter writes it and then notifies the dependent display properties through
 * updateProperty. pushPendingChanges writes the pending values into the engine and then calls
 * updateConfigurationData, which re-notifies and copies the engine's values back into the pending
 * fields, so pending state ends matching what the engine stored.
 */
using System.Collections.Generic;
using System.Linq;
using PLCSim.Utils;
using static PLCSim.Utils.PlcConstants;

namespace PLCSim.Model;

public class PlcAlarm : PlcObject
{
    /// <summary>
    /// One-based: the constructor adds 1 and each engine schedule call subtracts 1 again, so alarm
    /// 0 from the caller becomes AlarmNum 1 and engine slot 0.
    /// </summary>
    public int AlarmNum { get; set; }
    public List<string> AvailableDays { get; set; }
    public string PendingDayOn { get; set; }
    /// <summary>
    /// Hour text as edited, "*" or a number string, converted by getValueFromPendingString on push;
    /// the pending minute fields are plain numbers passed through unchanged.
    /// </summary>
    public string PendingHourOn { get; set; }
    public int PendingMinuteOn { get; set; }
    public string PendingDayOff { get; set; }
    public string PendingHourOff { get; set; }
    public int PendingMinuteOff { get; set; }
    public int DayOnNumeric
    {
        get => PlcEngine.plcDllGetAlarmOnDay(AlarmNum - 1);
        set
        {
            // The cast keeps only the low 8 bits, so 300 would be stored as 44.
            PlcEngine.plcDllSetAlarmOnDay(AlarmNum - 1, (byte)value);
            updateProperty(nameof(DayOnNumeric));
            updateProperty(nameof(DayOn));
        }
    }

    public string DayOn
    {
        get => alarmDaysDictionary.GetValueOrDefault(DayOnNumeric);
        // Reverse lookup by display name; an unknown or null name finds no entry and yields the
        // default key, 0.
        set => DayOnNumeric = alarmDaysDictionary.FirstOrDefault(x => x.Value.Equals(value)).Key;
    }

    public int HourOn
    {
        get => PlcEngine.plcDllGetAlarmOnHour(AlarmNum - 1);
        set
        {
            // The stored hour is shifted: 0 stands for "*" and n for hour n-1, as mapped by
            // getValueFromPendingString.
            PlcEngine.plcDllSetAlarmOnHour(AlarmNum - 1, (byte)value);
            updateProperty(nameof(HourOn));
            updateProperty(nameof(DisplayOnString));
        }
    }

    public int MinuteOn
    {
        get => PlcEngine.plcDllGetAlarmOnMinute(AlarmNum - 1);
        set
        {
            PlcEngine.plcDllSetAlarmOnMinute(AlarmNum - 1, (byte)value);
            updateProperty(nameof(MinuteOn));
            updateProperty(nameof(DisplayOnString));
        }
    }

    public int DayOffNumeric
    {
        get => PlcEngine.plcDllGetAlarmOffDay(AlarmNum - 1);
        set
        {
            PlcEngine.plcDllSetAlarmOffDay(AlarmNum - 1, (byte)value);
            updateProperty(nameof(DayOffNumeric));
            updateProperty(nameof(DayOff));
        }
    }
    
    public string DayOff
    {
        get => alarmDaysDictionary.GetValueOrDefault(DayOffNumeric);
        set => DayOffNumeric = alarmDaysDictionary.FirstOrDefault(x => x.Value.Equals(value)).Key;
    }

    public int HourOff
    {
        get => PlcEngine.plcDllGetAlarmOffHour(AlarmNum - 1);
        set
        {
            PlcEngine.plcDllSetAlarmOffHour(AlarmNum - 1, (byte)value);
            updateProperty(nameof(HourOff));
            updateProperty(nameof(DisplayOffString));
        }
    }

    public int MinuteOff
    {
        get => PlcEngine.plcDllGetAlarmOffMinute(AlarmNum - 1);
        set
        {
            PlcEngine.plcDllSetAlarmOffMinute(AlarmNum - 1, (byte)value);
            updateProperty(nameof(MinuteOff));
            updateProperty(nameof(DisplayOffString));
        }
    }

    /// <summary>
    /// Example: HourOn 6 and MinuteOn 7 give "05:07"; HourOn 0 gives "*:07".
    /// </summary>
    public string DisplayOnString => string.Format("{0}:{1:D2}", getPendingStringFromValue(HourOn), MinuteOn);

    /// <summary>
    /// The :00 format has no effect on the string from getPendingStringFromValue, so the result
    /// follows the same pattern as DisplayOnString.
    /// </summary>
    public string DisplayOffString => $"{getPendingStringFromValue(HourOff):00}:{MinuteOff:00}";

    /// <summary>
    /// Read from the engine's input state rather than the schedule, and refreshed only through
    /// updateRuntimeData.
    /// </summary>
    public bool IsEnabled => System.Convert.ToBoolean(PlcEngine.plcDllInputActive(AlarmNum, 0, (int)plcInputTypes.alarmEnable));

    /// <summary>
    /// PendingHour values map from "*" (default value) --> 0, "0" --> 1, "1" --> 2, "2" --> 3, etc...
    /// </summary>
    private int getValueFromPendingString(string pendingString)
    {
        if (pendingString == "*")
            return 0;
        try
        {
            // Example: "5" becomes 6; text that int.Parse rejects, including null, lands in the
            // catch and becomes 0, the same as "*".
            return int.Parse(pendingString) + 1;
        }
        catch (System.Exception)
        {
            return 0;
        }
    }

    private string getPendingStringFromValue(int value)
    {
        if (value == 0)
            return "*";
        // Inverse of getValueFromPendingString: 6 becomes "05", while 0 was already returned as
        // "*".
        return (value - 1).ToString("D2");
    }

    public override void pushPendingChanges()
    {
        // Each assignment goes through a setter that writes the engine at once.
        DayOn = PendingDayOn;
        HourOn = getValueFromPendingString(PendingHourOn);
        MinuteOn = PendingMinuteOn;
        DayOff = PendingDayOff;
        HourOff = getValueFromPendingString(PendingHourOff);
        MinuteOff = PendingMinuteOff;
        // Re-reads and resyncs the pending fields, so an unmatched day name or bad hour text is
        // replaced by the value the engine actually holds.
        updateConfigurationData();
    }

    public override void discardPendingChanges()
    {
        // Hours go back to their text form so the editor sees "*" or a two-digit hour.
        PendingDayOn = DayOn;
        PendingHourOn = getPendingStringFromValue(HourOn);
        PendingMinuteOn = MinuteOn;
        PendingDayOff = DayOff;
        PendingHourOff = getPendingStringFromValue(HourOff);
        PendingMinuteOff = MinuteOff;
    }

    /// <summary>
    /// This method causes the View to update from the Model (<see cref="PlcEngine"/>)
    /// </summary>
    public override void updateConfigurationData()
    {
        updateProperty(nameof(DayOn));
        updateProperty(nameof(HourOn));
        updateProperty(nameof(MinuteOn));
        updateProperty(nameof(DayOff));
        updateProperty(nameof(HourOff));
        updateProperty(nameof(MinuteOff));
        updateProperty(nameof(Annotation));
        updateProperty(nameof(DisplayOnString));
        updateProperty(nameof(DisplayOffString));
        discardPendingChanges();
    }

    /// <summary>
    /// This method causes the View to update from the Model (<see cref="PlcEngine"/>)
    /// </summary>
    public override void updateRuntimeData()
    {
        updateProperty(nameof(IsEnabled));
    }

    public PlcAlarm(int AlarmNum)
    {
        // Must be set before anything reads the engine, since every schedule getter indexes by it.
        this.AlarmNum = AlarmNum + 1;
        AvailableDays = [];
        // Keys 0 through 7 give eight entries; a key absent from the dictionary adds null.
        for (int i = 0; i <= 7; i++)
        {
            AvailableDays.Add(alarmDaysDictionary.GetValueOrDefault(i));
        }
        // Fills the pending fields from the engine so an editor opened now starts from the current
        // schedule.
        updateConfigurationData();
    }
}
