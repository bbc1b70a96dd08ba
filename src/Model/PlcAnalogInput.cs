/*
 * Exposes one analog input of a given slave as a value read from and written to PlcEngine, with
 * PendingValue held until pushPendingChanges writes it.
 */
namespace PLCSim.Model;

public class PlcAnalogInput(int InputNum, int InputSlave) : PlcObject
{
    public int PendingValue { get; set; }
    public int InputNum { get; set; } = InputNum;
    public int InputSlave { get; set; } = InputSlave;
    public int Value
    {
        // Both numbers are cast to byte, so only their low 8 bits reach the engine.
        get => PlcEngine.plcDllGetAnalogInput((byte)InputNum, (byte)InputSlave);
        set => PlcEngine.plcDllSetAnalogInput((byte)InputNum, (byte)InputSlave, value);
    }

    public override void updateRuntimeData()
    {
        base.updateRuntimeData();
        updateProperty(nameof(Value));
    }

    public override void pushPendingChanges()
    {
        base.pushPendingChanges();
        Value = PendingValue;
    }
}
