/*
 * Wraps one digital output of the PLC engine, addressed by a one-based output number and a slave
 * number, and reads and writes OutputVal directly in the engine.
 */
using System;

namespace PLCSim.Model
{
    public class DigitalOutput : PlcObject
    {
        public bool OutputVal
        {
            get
            {
                return Convert.ToBoolean(PlcEngine.plcDllGetDigitalOutput(OutputNum-1,(byte)OutputSlave));
            }
            set
            {
                PlcEngine.plcDllSetDigitalOutput((byte)(OutputNum - 1), (byte)OutputSlave, Convert.ToByte(value));
                // Only a nonzero slave, a "Remote" entry in slaveNameDictionary rather than
                // "Local" (0), triggers plcDllUpdateSlaveDigitalOutputs after the write.
                if (OutputSlave > 0)
                    PlcEngine.plcDllUpdateSlaveDigitalOutputs();
                updateProperty("OutputVal");
            }
        }
        public int OutputNum { get; set; }
        public int OutputSlave { get; set; }

        public override void updateRuntimeData()
        {
            updateProperty("OutputVal");
        }

        public DigitalOutput(int OutputNum, int OutputSlave)
        {
            this.OutputNum=OutputNum+1;
            this.OutputSlave = OutputSlave;
        }
   }
}
