/*
 * Binds one comparator's source and level in PlcEngine to the view, with pending copies for
 * editing. Getters read the engine and setters write it; pushPendingChanges writes both pending
 * values, discardPendingChanges copies the engine values back, and updateConfigurationData
 * re-notifies and then discards.
 */
using System.Collections.Generic;
using System.Linq;
using PLCSim.Utils;

namespace PLCSim.Model;

public class PlcComparator : PlcObject
{
    /// <summary>
    /// One-based; engine calls pass ComparatorNum - 1.
    /// </summary>
    public int ComparatorNum { get; set; }
    public string PendingComparatorSource { get; set; }
    public int PendingComparatorValue { get; set; }
    public List<string> AvailableSources { get; set; }
    public int ComparatorValue
    {
        get => PlcEngine.plcDllGetComparatorLevel(ComparatorNum - 1);
        set
        {
            // Unlike the source, the level is passed as an int without a byte cast.
            PlcEngine.plcDllSetComparatorLevel(ComparatorNum - 1, value);
            updateProperty(nameof(ComparatorValue));
        }
    }

    public int ComparatorSourceNumeric
    {
        get => PlcEngine.plcDllGetComparatorSource(ComparatorNum - 1);
        set
        {
            PlcEngine.plcDllSetComparatorSource(ComparatorNum - 1, (byte)value);
            updateProperty(nameof(ComparatorSource));
        }
    }

    public string ComparatorSource
    {
        get => PlcConstants.comparatorSourceDictionary.GetValueOrDefault(ComparatorSourceNumeric);
        set
        {
            // An unmatched or null name falls back to key 0; the numeric setter already notifies
            // ComparatorSource, so it is notified twice.
            ComparatorSourceNumeric = PlcConstants.comparatorSourceDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
            updateProperty(nameof(ComparatorSource));
        } 
    }


    public override void pushPendingChanges()
    {
        ComparatorSource = PendingComparatorSource;
        // No updateConfigurationData follows, so the pending fields keep the edited text even when
        // the source name matched nothing.
        ComparatorValue = PendingComparatorValue;
    }

    public override void discardPendingChanges()
    {
        PendingComparatorSource = ComparatorSource;
        PendingComparatorValue = ComparatorValue;
    }

    public override void updateConfigurationData()
    {
        updateProperty(nameof(ComparatorSource));
        updateProperty(nameof(ComparatorValue));
        discardPendingChanges();
    }

    public PlcComparator(int ComparatorNum)
    {
        this.ComparatorNum = ComparatorNum + 1;
        AvailableSources = [];
        // Only keys 0 and 1 are offered as sources.
        for (int i = 0; i < 2; i++)
        {
            AvailableSources.Add(PlcConstants.comparatorSourceDictionary.GetValueOrDefault(i));
        }
        updateConfigurationData();
    }
}
