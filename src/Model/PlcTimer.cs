/*
 * Wraps one engine timer, whose preset value, type and status bits are reached by a zero-based
 * index while TimerNum stays one-based for display. Pending fields hold edits until
 * pushPendingChanges writes them. updateConfigurationData re-reads the configuration and copies it
 * into the pending fields, and updateRuntimeData refreshes the elapsed time and status flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PLCSim.Utils;

namespace PLCSim.Model
{
    public class PlcTimer : PlcObject
    {
        public int TimerNum { get; set; }

        public List<string> AvailableTimerTypes { get; set; }

        public int PendingTimerValue { get; set; }
        public string PendingTimerType { get; set; }

        public int TimerValue 
        { 
            // TimerNum is one-based, so the engine index is TimerNum - 1.
            get => PlcEngine.plcDllGetTimerValue(TimerNum - 1);

            set
            {
                PlcEngine.plcDllSetTimerValue(TimerNum - 1, value);
                updateProperty("TimerValue");
            }
        }

        public int CurrentTime
        {
            get => PlcEngine.plcDllGetTimerCurrent(TimerNum - 1);
            set { }
        }

        public int TimerTypeNumeric
        {
            get => PlcEngine.plcDllGetTimerType(TimerNum - 1);

            set
            {
                PlcEngine.plcDllSetTimerType(TimerNum -1, (byte)value);

                updateProperty("TimerTypeNumeric");
                updateProperty("TimerType");
                updateProperty("TimerTypeShort");
            }
        }

        public string TimerType
        {
            get => Utils.PlcConstants.timerTypeLongDictionary.GetValueOrDefault(TimerTypeNumeric);

            // An unknown name matches no entry, so the key of the default pair, 0, is written.
            set => TimerTypeNumeric = PlcConstants.timerTypeLongDictionary.Where(x => x.Value.Equals(value)).FirstOrDefault().Key;
        }

        public string TimerTypeShort
        {
            get => PlcConstants.timerTypeShortDictionary.GetValueOrDefault(TimerTypeNumeric);
            set { }
        }

        public bool TimerEnabled
        {
            // Status bits in the attribute byte: bit 0 is enabled, bit 1 is timing, bit 2 is done.
            get => (PlcEngine.plcDllGetTimerAttr(TimerNum - 1) & 0b01) > 0;
            set {}
        }

        public bool TimerTiming
        {
            get => (PlcEngine.plcDllGetTimerAttr(TimerNum - 1) & 0b10) > 0;
            set { }
        }

        public bool TimerDone
        {
            get => (PlcEngine.plcDllGetTimerAttr(TimerNum - 1) & 0b100) > 0;
            set { }
        }

        public override void pushPendingChanges()
        {
            TimerValue = PendingTimerValue;
            TimerType = PendingTimerType;
        }

        public override void discardPendingChanges()
        {
            PendingTimerValue = TimerValue;
            PendingTimerType = TimerType;
        }

        public override void updateConfigurationData()
        {
            updateProperty("TimerValue");
            updateProperty("TimerTypeNumeric");
            updateProperty("TimerTypeShort");
            updateProperty("TimerType");

            discardPendingChanges();
        }

        public override void updateRuntimeData()
        {
            updateProperty("CurrentTime");
            updateProperty("TimerEnabled");
            updateProperty("TimerTiming");
            updateProperty("TimerDone");
        }

        public PlcTimer(int timerNum) 
        {
            // Given index 0, TimerNum becomes 1 and the engine calls use index 0 again. Type 0 is
            // written to the engine before updateConfigurationData loads the pending fields from
            // it.
            TimerNum = timerNum + 1;
            TimerTypeNumeric = 0;

            AvailableTimerTypes = new List<string>();

            // Type codes 0 to 2 are added in order, so each list position equals its code.
            for (int i = 0; i < 3; i++)
                AvailableTimerTypes.Add(PlcConstants.timerTypeLongDictionary.GetValueOrDefault(i));


            updateConfigurationData();
        }
    }
}
