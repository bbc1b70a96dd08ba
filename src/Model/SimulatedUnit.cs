/*
 * Models one slave unit with twelve digital inputs, eight digital outputs, two analog inputs and
 * two analog outputs. Each channel is built from its zero-based index and the slave number. The
 * unit's use count is the sum over its digital inputs and outputs only, and resetting usage walks
 * those same two collections.
 */
using PLCSim.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PLCSim.Model
{
    public class SimulatedUnit : PlcObject
    {
        public ObservableCollection<DigitalInput> DigitalInputs { get; set; }
        public ObservableCollection<DigitalOutput> DigitalOutputs { get; set; }
        public ObservableCollection<PlcAnalogInput> ADCInputs { get; set; }
        public ObservableCollection<PlcAnalogOutput> DACOutputs { get; set; }

        public int SlaveNum { get; set; }
        public string UnitName { get; set; }

        public SimulatedUnit(int SlaveNum)
        {
            this.SlaveNum = SlaveNum;
            // A slave number missing from the name dictionary leaves UnitName null.
            UnitName = Utils.PlcConstants.slaveNameDictionary.GetValueOrDefault(SlaveNum);

            DigitalInputs = new ObservableCollection<DigitalInput>();

            for (int i = 0; i < 12; i++)
                DigitalInputs.Add(new DigitalInput(i, SlaveNum));

            DigitalOutputs = new ObservableCollection<DigitalOutput>();

            for (int i = 0; i < 8; i++)
                DigitalOutputs.Add(new DigitalOutput(i, SlaveNum));

            ADCInputs = new ObservableCollection<PlcAnalogInput>();

            for (int i = 0; i < 2; i++)
                ADCInputs.Add(new PlcAnalogInput(i, SlaveNum));

            DACOutputs = new ObservableCollection<PlcAnalogOutput>();
            for (int i = 0; i < 2; i++)
                DACOutputs.Add(new PlcAnalogOutput(i, SlaveNum));
        }

        /// <summary>
        /// Reading this also calls updateProperty on every digital channel, so each channel's
        /// displayed count is refreshed as a side effect of summing. Analog channels are not
        /// counted.
        /// </summary>
        public override int UseCount 
        { 
            get 
            {
                int UseCountOut = 0;

                foreach (PlcObject obj in DigitalInputs)
                {
                    UseCountOut += obj.UseCount;
                    obj.updateProperty("UseCount");
                }

                foreach (PlcObject obj in DigitalOutputs)
                {
                    UseCountOut += obj.UseCount;
                    obj.updateProperty("UseCount");
                }

                return UseCountOut;
            }
        }

        public override void resetUsageCount()
        {
            foreach (PlcObject obj in DigitalInputs)
            {
                obj.resetUsageCount();
                obj.updateProperty("UseCount");
            }

            foreach (PlcObject obj in DigitalOutputs)
            {
                obj.resetUsageCount();
                obj.updateProperty("UseCount");
            }

            // The unit's own count is refreshed after all of its channels have been reset.
            updateProperty("UseCount");
        }

        /// <summary>
        /// Turns every digital output off, while inputs and analog channels keep their values.
        /// </summary>
        public void resetUnit()
        {
            for (int i = 0; i < DigitalOutputs.Count; i++)
                DigitalOutputs[i].OutputVal = false;
        }

    }
}
