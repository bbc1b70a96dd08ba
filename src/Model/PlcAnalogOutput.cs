/*
 * Read-only view of one slave's DAC output in PlcEngine, refreshed by updateRuntimeData.
 */
namespace PLCSim.Model;

public class PlcAnalogOutput : PlcObject
{
    public int OutputNum { get; set; }
    public int OutputSlave { get; set; }
    public int Value
    {
        // Slave comes first here, then output number, the reverse of the analog input calls.
        get => PlcEngine.plcDllGetDac((byte)OutputSlave, (byte)OutputNum);
        // Assignments are ignored; the value comes only from the engine.
        set { }
    }

    public override void updateRuntimeData()
    {
        base.updateRuntimeData();
        updateProperty(nameof(Value));
    }

    public PlcAnalogOutput(int OutputNum, int OutputSlave)
    {
        this.OutputNum = OutputNum;
        this.OutputSlave = OutputSlave;
    }
}
