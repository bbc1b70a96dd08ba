/*
 * Binds one counter in PlcEngine to the view: its writable value and type, and a read-only current
 * count and status flags decoded from the attribute value. Configuration goes through pending
 * fields that pushPendingChanges writes and discardPendingChanges reloads, while updateRuntimeData
 * re-notifies the live count and flags for polling. The constructor forces the type to ctu and
 * then loads the pending values from the engine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PLCSim.Utils;

namespace PLCSim.Model;

public class PlcCounter : PlcObject
{
    private int _CounterNum;
    public int PendingCounterValue { get; set; }
    public string PendingCounterType { get; set; }
    public List<string> AvailableCounterTypes { get; set; }

    public int CounterNum
    {
        get => _CounterNum;

        set
        {
            // Skips the notification when the number is unchanged.
            if (_CounterNum != value)
            {
                _CounterNum = value;
                updateProperty(nameof(CounterNum));
            }
        }
    }

    public int CounterValue
    {
        // Engine calls use the zero-based index CounterNum - 1.
        get => PlcEngine.plcDllGetCounterValue(CounterNum - 1);
        set
        {
            PlcEngine.plcDllSetCounterValue(CounterNum - 1, value);
            updateProperty(nameof(CounterValue));
        }
    }

    public int CurrentValue
    {
        // Read-only: the setter discards assignments, and this running count is kept apart from
        // the writable CounterValue.
        get => PlcEngine.plcDllGetCounterCurrent(CounterNum - 1);
        set { }
    }

    public bool CounterEnabled
    {
        // Each flag tests one bit of the attribute: 0x8 enabled, 0x10 counting, 0x20 done; an
        // attribute of 0x28 reads as enabled and done but not counting.
        get => (PlcEngine.plcDllGetCounterAttr(CounterNum - 1) & 0x8) > 0;
        set { }
        }

    public bool CounterCounting
    {
        get => (PlcEngine.plcDllGetCounterAttr(CounterNum - 1) & 0x10) > 0;
        set { }
    }

    public bool CounterDone
    {
        get => (PlcEngine.plcDllGetCounterAttr(CounterNum - 1) & 0x20) > 0;
        set { }
    }

    public string CounterType
    {
        get =>
            PlcConstants.counterTypeLongDictionary.GetValueOrDefault(
                CounterTypeNumeric);
        set
        {
            // An unknown or null name resolves to key 0.
            CounterTypeNumeric = PlcConstants.counterTypeLongDictionary.FirstOrDefault(x => x.Value.Equals(value)).Key;
        }
    }

    /// <summary>
    /// Short and long names both use the numeric type as key, which is why the CounterTypeNumeric
    /// setter notifies all three.
    /// </summary>
    public string CounterTypeShort => 
        PlcConstants.counterTypeShortDictionary.GetValueOrDefault(
            CounterTypeNumeric);

    public int CounterTypeNumeric
    {
        get => PlcEngine.plcDllGetCounterType(CounterNum - 1);
        set
        {
            PlcEngine.plcDllSetCounterType(CounterNum - 1, (byte)value);
            updateProperty(nameof(CounterTypeNumeric));
            updateProperty(nameof(CounterType));
            updateProperty(nameof(CounterTypeShort));
        }
    }

    public override void pushPendingChanges()
    {
        CounterType = PendingCounterType;
        CounterValue = PendingCounterValue;
    }

    public override void discardPendingChanges()
    {
        PendingCounterType = CounterType;
        PendingCounterValue = CounterValue;
    }

    public override void updateConfigurationData()
    {
        updateProperty(nameof(CounterValue));
        updateProperty(nameof(CounterTypeNumeric));
        updateProperty(nameof(CounterTypeShort));
        updateProperty(nameof(CounterType));
        discardPendingChanges();
    }

    public override void updateRuntimeData()
    {
        updateProperty(nameof(CurrentValue));
        updateProperty(nameof(CounterEnabled));
        updateProperty(nameof(CounterCounting));
        updateProperty(nameof(CounterDone));
    }

    public PlcCounter(int counterNum)
    {
        CounterNum = counterNum + 1;
        // The constructor writes ctu into the engine, which overwrites whatever type the
        // engine already held for this counter.
        CounterTypeNumeric = (int)PlcConstants.plcCounterTypes.ctu;
        AvailableCounterTypes = [];
        // Runs once, so only the key 0 type is offered.
        for (int i = 0; i < 1; i++)
        {
            AvailableCounterTypes.Add(PlcConstants.counterTypeLongDictionary.GetValueOrDefault(i));
        }
        // Notifies and fills PendingCounterType and PendingCounterValue from the engine.
        updateConfigurationData();
    }
}
