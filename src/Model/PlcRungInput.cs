/*
 * Exposes one input slot of a rung to the editor. Each read or write of the committed kind, number
 * or slave calls the engine, so nothing is cached here. The editor changes the Pending fields, and
 * pushPendingChanges writes them to the engine and then refreshes them from it. Choosing a pending
 * kind rebuilds the list of numbers that kind allows. The model links InputReference to the object
 * the engine numbers name, and that object supplies the annotation shown for the slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PLCSim.ViewModels;
using PLCSim.Utils;

namespace PLCSim.Model
{
    /// <summary>
    /// One input of a rung: the committed kind, number and slave live in the native engine under
    /// the parent rung's number and the input's index, while the Pending* fields hold unapplied
    /// edits. An odd kind is the inverted twin of the even one.
    /// </summary>
    public class PlcRungInput : PlcObject
    {
        public PlcRung parentRung { get; set; }
        public int inputIndex { get; set; }
        /// <summary>
        /// Slot in the referenced object's annotation array; the model resets it to 0 whenever it
        /// links the slot to an object.
        /// </summary>
        public int AnnotationIndex { get; set; }

        private RungBranchData _InputRungBitmap;
        private string _PendingInputType;

        PlcObject _InputReference;

        public ObservableCollection<string> availableInputNums { get; set; }
        public List<string> availableInputTypes { get; set; }
        public List<string> AvailableInputSlaves { get; set; }

        /// <summary>
        /// Setting a kind rebuilds the number list and resets PendingInput, so a pending number
        /// must be set after its kind.
        /// </summary>
        public string PendingInputType
        {
            get => _PendingInputType; set
            {
                _PendingInputType = value;
                UpdateAvailableInputNums();
            }
        }
        public string PendingInput { get; set; }
        public string PendingInputSlave { get; set; }
        public bool PendingInputInv { get; set; }

        public Annotation Annotation
        {
            get
            {
                // With no reference, each read returns a new empty annotation, and edits to it are
                // kept nowhere.
                if (InputReference != null)
                {
                    return InputReference.Annotations[AnnotationIndex];
                }

                return new Annotation("");
            }

            set
            {
                // Replaces the slot in the object's array, so every input that points at the same
                // object and slot shows the new annotation.
                if (InputReference != null)
                    InputReference.Annotations[AnnotationIndex] = value;
                updateProperty("Annotation");
                updateProperty("StringRepresentation");
            }
        }

        public PlcObject InputReference
        {
            get => _InputReference;
            set
            {
                if (_InputReference != value)
                {
                    _InputReference = value;
                    updateProperty("InputReference");
                    updateProperty("Annotation");
                }
            }
        }

        /// <summary>
        /// The long and short names belong to the plain kind, so the inverted bit is masked first.
        /// </summary>
        public string InputType => InputStringTranslator.TranslateIntToLongString(InputTypeNumeric & ~1);

        public string InputTypeShort => InputStringTranslator.TranslateIntToShortString(InputTypeNumeric & ~1);

        public int InputTypeNumeric
        {
            // Values are cast to byte for the engine.
            get => PlcEngine.plcDllGetRungInputTypes(parentRung.rungNum, (byte)inputIndex);
            set
            {
                PlcEngine.plcDllSetRungInputTypes(parentRung.rungNum, (byte)inputIndex, (byte)value);
                updateProperty("InputType");
                updateProperty("InputTypeNumeric");
                updateProperty("InputTypeShort");
                updateProperty("IsInverted");
                updateProperty("StringRepresentation");
            }
        }

        public bool IsInverted => (InputTypeNumeric & 1) == 1;

        /// <summary>
        /// Reverse lookup of the long type name, so it is always a plain, even kind.
        /// </summary>
        public int PendingInputTypeNumeric => InputStringTranslator.TranslateLongStringToInt(PendingInputType);

        private void UpdateAvailableInputNums()
        {
            availableInputNums.Clear();

            // A kind missing from the dictionary gives a maximum of 0. Example: a kind mapped to 8
            // offers "1" to "8".
            int maxInNum = PlcConstants.availableInputNumsDictionary.GetValueOrDefault(PendingInputTypeNumeric);

            for (int i = 1; i <= maxInNum; i++)
                availableInputNums.Add(i.ToString());

            // A newly chosen kind starts at its first number.
            PendingInput = availableInputNums[0];
        }

        public int Input
        {
            get => PlcEngine.plcDllGetRungInputs(parentRung.rungNum, (byte)inputIndex);
            set
            {
                PlcEngine.plcDllSetRungInputs(parentRung.rungNum, (byte)inputIndex, (byte)value);
                updateProperty("Input");
                updateProperty("StringRepresentation");
            }
        }

        public string InputSlave
        {
            get => PlcConstants.slaveNameDictionary.GetValueOrDefault(InputSlaveNumeric);
            // The name is looked up by value; a name not in the dictionary gives the default pair,
            // whose key is 0.
            set => InputSlaveNumeric = PlcConstants.slaveNameDictionary.FirstOrDefault(x => x.Value.Equals(value)).Key;
        }

        public int InputSlaveNumeric
        {
            get => PlcEngine.plcDllGetRungInputSlave(parentRung.rungNum, (byte)inputIndex);
            set
            {
                PlcEngine.plcDllSetRungInputSlave(parentRung.rungNum, (byte)inputIndex, (byte)value);
                updateProperty("InputSlaveNumeric");
                updateProperty("InputSlave");
                updateProperty("StringRepresentation");
            }
        }

        /// <summary>
        /// Whether the contact passes power: the engine applies the inversion of an odd kind.
        /// </summary>
        public bool IsEnergized
        {
            get => PlcEngine.plcDllInputActive(Input, (byte)InputSlaveNumeric, (byte)InputTypeNumeric) > 0;
            set { }
        }

        public RungBranchData InputRungBitmap
        {
            get => _InputRungBitmap;
            set
            {
                if (_InputRungBitmap != value)
                {
                    _InputRungBitmap = value;
                    updateProperty("InputRungBitmap");
                }
            }
        }

        /// <summary>
        /// Like the output's, with a leading "/" for an inverted contact, e.g. "/I:3" or "/2i3".
        /// </summary>
        public string StringRepresentation
        {
            get
            {
                // Number 0 marks an empty slot.
                if (Input == 0)
                {
                    return "--";
                }

                string inverted = IsInverted ? "/" : "";
                if (InputSlaveNumeric > 0)
                    return inverted + InputSlaveNumeric.ToString() + InputTypeShort.ToLower() + Input.ToString();
                else
                    return inverted + InputTypeShort + ":" + Input.ToString();
            }
        }

        public override void pushPendingChanges()
        {
            // The plain kind comes from the type list and the inverted check box sets its odd bit.
            InputTypeNumeric = PendingInputTypeNumeric | (PendingInputInv ? 1 : 0);
            // The number is its position in the list plus one, so "3" gives 3. A pending value not
            // in the list, such as "-", gives -1 + 1 = 0, an empty slot.
            Input = availableInputNums.IndexOf(PendingInput) + 1;
            InputSlave = PendingInputSlave;
            // Re-reads the slot so the pending fields match what the engine stored.
            updateConfigurationData();
        }

        public override void discardPendingChanges()
        {
            // The kind is set first because its setter resets PendingInput, which the lines below
            // then overwrite.
            PendingInputType = InputType;

            // An empty slot shows "-" as its pending number.
            if (Input > 0)
                PendingInput = availableInputNums[Input - 1];
            else
                PendingInput = "-";

            PendingInputSlave = InputSlave;
            PendingInputInv = IsInverted;
        }

        public override void updateConfigurationData()
        {
            updateProperty("InputType");
            updateProperty("InputTypeShort");
            updateProperty("IsInverted");
            updateProperty("Input");
            updateProperty("InputSlave");
            updateProperty("StringRepresentation");
            discardPendingChanges();
        }

        public override void updateRuntimeData()
        {
            updateProperty("IsEnergized");
        }

        public PlcRungInput(PlcRung parentRung, int inputIndex)
        {
            this.parentRung = parentRung;
            this.inputIndex = inputIndex;

            availableInputTypes = new List<string>();
            AvailableInputSlaves = new List<string>();
            availableInputNums = new ObservableCollection<string>();
            InputRungBitmap = new RungBranchData();

            // Only the plain, even kinds are offered; inversion is chosen apart.
            for (int i = 0; i < (int)PlcConstants.plcInputTypes.last; i += 2)
            {
                availableInputTypes.Add(InputStringTranslator.TranslateIntToLongString(i));
            }

            // Slave names 0 to maxSlaves, the same range as the model's units.
            for (int i = 0; i <= PlcConstants.maxSlaves; i++)
            {
                AvailableInputSlaves.Add(PlcConstants.slaveNameDictionary.GetValueOrDefault(i));
            }

            // The number list must exist before discardPendingChanges looks up the committed
            // number in it.
            UpdateAvailableInputNums();

            discardPendingChanges();
        }
    }
}
