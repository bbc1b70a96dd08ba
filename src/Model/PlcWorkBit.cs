/*
 * Exposes one engine working bit through the one-based BitNum. Any nonzero engine value reads as
 * true, and writes store true as 1 and false as 0.
 */
using System;

namespace PLCSim.Model
{
    public class PlcWorkBit : PlcObject
    {
        public int BitNum { get; set; }

        public bool BitValue 
        { 
            get => Convert.ToBoolean(PlcEngine.plcDllGetWorkingBit(BitNum - 1));

            set
            {
                PlcEngine.plcDllSetWorkingBit(BitNum -1, Convert.ToByte(value));
                updateProperty("BitValue");
            }
        }

        public override void updateRuntimeData()
        {
            updateProperty("BitValue");
        }

        public PlcWorkBit(int bitNum) 
        {
            BitNum = bitNum + 1;
        }
    }
}
