/*
 * Exposes one analog output channel of the PLC engine for editing. Each setting is read and
 * written straight through PlcEngine calls and has a string twin that maps the engine's number to
 * a display name from the PlcConstants dictionaries. The Pending members hold edits not yet
 * applied: discardPendingChanges copies the live values into them, and pushPendingChanges writes
 * them back through the string setters. The constructor zeroes the channel, fills the choice lists
 * and then loads the pending copies from the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PLCSim.Utils.PlcConstants;
using PLCSim.Utils;

namespace PLCSim.Model
{
    public class AnalogOutputValue : PlcObject
    {
        private string _PendingInputModeString;
        /// <summary>
        /// The pending source is kept as a dictionary key, not a string, and the
        /// PendingInputSourceString accessors convert in both directions.
        /// </summary>
        private int PendingInputSource = 0;

        public List<string> availableSources { get; set; }
        public List<string> availableModes { get; set; }
        public List<string> availableOutputs { get; set; }
        public List<string> availableUnits { get; set; }
        /// <summary>
        /// One-based channel number; every engine call passes Index - 1.
        /// </summary>
        public int Index { get; set; }

        public int InputMode
        {
            get 
            {
                return PlcEngine.plcDllGetAnChannelMode(Index-1);
            }
            set
            {
                // The cast to byte keeps only the low eight bits, so a value of 256 would reach
                // the engine as 0.
                PlcEngine.plcDllSetAnChannelMode(Index-1, (byte)value);
                updateProperty("InputMode");
            }
        }
        public string InputModeString
        {
            get
            {
                // GetValueOrDefault returns null when the engine reports a mode that has no name
                // in analogOutModeDictionary.
                return analogOutModeDictionary.GetValueOrDefault(InputMode);
            }
            set
            {
                // Reverse lookup by name: FirstOrDefault yields a default pair with Key 0 when no
                // name matches, so an unknown or null string sets mode 0, "Set Value".
                InputMode = analogOutModeDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
                updateProperty("InputModeString");
            }
        }
        public string PendingInputModeString
        {
            get 
            {
                return _PendingInputModeString;
            }
            set
            {
                _PendingInputModeString = value;
                updateProperty("PendingInputModeString");
            }
        }

        public int InputValue
        {
            get
            {
                return PlcEngine.plcDllGetAnChannelSetValue(Index - 1);
            }
            set
            {
                PlcEngine.plcDllSetAnChannelSetValue(Index - 1, value);
                updateProperty("InputValue");
            }
        }
        public int PendingInputValue { get; set; }
        public int InputSource
        {
            get
            {
                return PlcEngine.plcDllGetAnChannelInAdc(Index - 1);
            }
            set
            {
                PlcEngine.plcDllSetAnChannelInAdc(Index - 1, (byte)value);
                updateProperty("InputSource");
            }
        }
        public string InputSourceString
        {
            get
            {
                return comparatorSourceDictionary.GetValueOrDefault(InputSource);
            }
            set
            {
                InputSource = comparatorSourceDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
                updateProperty("InputSourceString");
            }
        }
        public string PendingInputSourceString
        {
            get
            {
                return comparatorSourceDictionary.GetValueOrDefault(PendingInputSource);
            }
            set
            {
                // This is the same reverse lookup as the other string setters. For example, "ADC
                // 2" stores 1, while an unmatched string stores 0 and reads back as "ADC 1".
                PendingInputSource = comparatorSourceDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
            }
        }
        public int InputSlave
        {
            get
            {
                return PlcEngine.plcDllGetAnChannelInSlave(Index - 1);
            }
            set
            {
                PlcEngine.plcDllSetAnChannelInSlave(Index - 1, (byte)value);
                updateProperty("InputSlave");
            }
        }
        public string InputSlaveString
        {
            get
            {
                // Slave numbers map to names such as 0 = "Local" and 3 = "Remote 3".
                return slaveNameDictionary.GetValueOrDefault(InputSlave);
            }
            set
            {
                InputSlave = slaveNameDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
                updateProperty("InputSlaveString");
            }
        }
        public string PendingInputSlaveString { get; set; }
        public int Output
        {
            get
            {
                return PlcEngine.plcDllGetAnChannelOutDac(Index - 1);
            }
            set
            {
                PlcEngine.plcDllSetAnChannelOutDac(Index - 1, (byte)value);
            }
        }
        public string OutputString
        {
            get
            {
                return analogOutputDictionary.GetValueOrDefault(Output);
            }
            set
            {
                Output = analogOutputDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
                updateProperty("OutputString");
            }
        }
        public string PendingOutputString { get; set; }
        public int OutputSlave
        {
            get
            {
                return PlcEngine.plcDllGetAnChannelOutSlave(Index - 1);
            }
            set
            {
                PlcEngine.plcDllSetAnChannelOutSlave(Index - 1, (byte)value);
                updateProperty("OutputSlave");
            }
        }
        public string OutputSlaveString
        {
            get
            {
                return slaveNameDictionary.GetValueOrDefault(OutputSlave);
            }
            set
            {
                OutputSlave = slaveNameDictionary.FirstOrDefault(o => o.Value.Equals(value)).Key;
                updateProperty("OutputSlaveString");
            }
        }
        public string PendingOutputSlave { get; set; }
        public bool OutputActive
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        public override void updateConfigurationData()
        {
            base.updateConfigurationData();
            updateProperty("OutputString");
            updateProperty("InputModeString");
            updateProperty("InputMode");
            updateProperty("InputSourceString");
            updateProperty("InputValue");
            updateProperty("InputSlaveString");
            updateProperty("OutputSlaveString");
        }

        public override void updateRuntimeData()
        {
            base.updateRuntimeData();
            updateProperty("OutputActive");
        }

        public override void discardPendingChanges()
        {
            // Each pending member receives the display string of the live engine value, so the
            // pending members start equal to what the engine currently holds.
            base.discardPendingChanges();
            PendingInputModeString = InputModeString;
            PendingInputValue = InputValue;
            PendingInputSlaveString = InputSlaveString;
            PendingOutputString = OutputString;
            PendingInputSourceString = InputSourceString;
            PendingOutputSlave = OutputSlaveString;
        }

        public override void pushPendingChanges()
        {
            base.pushPendingChanges();
            // Each assignment goes through a string setter that looks the name up in its
            // dictionary and writes the key to the engine. Pending strings must therefore match
            // the dictionary text exactly, since Equals is case-sensitive.
            InputModeString = PendingInputModeString;
            // InputValue is the only pending value kept as a plain number and written without a
            // lookup.
            InputValue = PendingInputValue;
            InputSlaveString = PendingInputSlaveString;
            OutputString = PendingOutputString;
            InputSourceString= PendingInputSourceString;
            OutputSlaveString = PendingOutputSlave;
        }

        public AnalogOutputValue(int index)
        {
            // The caller passes a zero-based index and storing it plus one keeps Index one-based;
            // for example, index 0 gives Index 1, which addresses engine channel 0.
            Index = index + 1;
            // Writes zero to the engine for mode, source, set value and output before any list
            // exists, so building an instance resets its channel.
            InputMode = 0;
            InputSource = 0;
            InputValue = 0;
            Output = 0;
            availableModes= new List<string>();
            availableSources= new List<string>();
            availableOutputs= new List<string>();
            availableUnits= new List<string>();

            // Fills each choice list with the dictionary names at keys 0 up to the count. For
            // example, with dacOutputs = 2 the mode list is "Set Value", "Tracking".
            for (int i = 0; i < dacOutputs; i++)
            {
                availableModes.Add(((analogOutModeDictionary) as Dictionary<int, string>).GetValueOrDefault(i)); 
            }

            for(int i = 0; i < dacOutputs; i++)
            {
                availableOutputs.Add(((analogOutputDictionary) as Dictionary<int, string>).GetValueOrDefault(i));
            }

            for (int i = 0; i < adcInputs; i++)
            {
                availableSources.Add(((comparatorSourceDictionary) as Dictionary<int, string>).GetValueOrDefault(i));
            }

            for (int i = 0; i < maxSlaves; i++)
            {
                availableUnits.Add(((slaveNameDictionary) as Dictionary<int, string>).GetValueOrDefault(i));
            }

            // discardPendingChanges reads back the zeros written above, so a new instance starts
            // with its pending values equal to the live ones.
            updateConfigurationData();
            discardPendingChanges();
        }
    }
}
