/*
 * Exposes one hold bit in PlcEngine as a bool that the view can set and that updateRuntimeData
 * refreshes.
 */
namespace PLCSim.Model;

public class PlcHoldBit(int bitNum) : PlcObject
{
    /// <summary>
    /// One-based; the engine index is BitNum - 1, and true is written as 1, false as 0.
    /// </summary>
    public int BitNum { get; set; } = bitNum + 1;
    public bool BitValue
    {
        get => System.Convert.ToBoolean(PlcEngine.plcDllGetHoldBit(BitNum - 1));
        set
        {
            PlcEngine.plcDllSetHoldBit(BitNum - 1, System.Convert.ToByte(value));
            updateProperty(nameof(BitValue));
        }
    }

    public override void updateRuntimeData()
    {
        updateProperty(nameof(BitValue));
    }
}
