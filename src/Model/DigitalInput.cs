/*
 * Wraps one digital input of the PLC engine, addressed by a one-based input number and a slave
 * number. InputVal reads and writes the engine directly, while PendingInputVal holds an edit until
 * pushPendingChanges applies it.
 */
using System;

namespace PLCSim.Model
{
    public class DigitalInput : PlcObject
    {
        public int InputNum { get; set; }
        public int SlaveNum { get; set; }
        public bool PendingInputVal { get; set; }

        public bool InputVal
        {
            get 
            {
                return Convert.ToBoolean(PlcEngine.plcDllGetDigitalInput(InputNum-1,(byte)SlaveNum));
            }
            set 
            {
                PlcEngine.plcDllSetDigitalInput((byte)(InputNum - 1), (byte)SlaveNum, Convert.ToByte(value));
                updateProperty("InputVal");
            }
        }

        public override void updateRuntimeData()
        {
            updateProperty("InputVal");
            updateProperty("PendingInputVal");
        }

        public override void pushPendingChanges()
        {
            InputVal = PendingInputVal;
        }

        public override void discardPendingChanges()
        {
            PendingInputVal = InputVal;
        }

        public DigitalInput(int InputNum, int SlaveNum)
        {
            // Stored one-based, while the engine calls pass InputNum - 1, so argument 0 reaches
            // the engine as input 0. discardPendingChanges then starts the pending value at the
            // engine's current state.
            this.InputNum = InputNum + 1;
            this.SlaveNum = SlaveNum;
            discardPendingChanges();
        }
    }
}
