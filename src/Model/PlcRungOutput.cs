/*
 * Represents the output coil of one ladder rung. Its type, number and slave are stored in the PLC
 * engine, keyed by the parent rung's number, while the Pending* properties hold editor selections.
 * discardPendingChanges copies the engine values into the pending fields, and pushPendingChanges
 * writes them back and then re-reads them through updateConfigurationData. updateRuntimeData
 * refreshes only the energised state. Every change to PendingOutputType rebuilds
 * availableOutputNums, so the offered output numbers follow the pending type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using PLCSim.ViewModels;
using PLCSim.Utils;

namespace PLCSim.Model
{
    public class PlcRungOutput : PlcObject
    {
        public PlcRung parentRung { get; set; }
        public int AnnotationIndex { get; set; }

        /// <summary>
        /// Branch connection flags used when drawing this output. The setter signals a change only
        /// when a different instance is assigned.
        /// </summary>
        private RungBranchData _OutputRungBitmap;
        private string _PendingOutputType;

        PlcObject _OutputReference;

        public List<string> AvailableSlaves { get; set; }
        public ObservableCollection<string> availableOutputNums { get; set; }
        public List<string> availableOutputTypes { get; set; }
        public List<string> AvailableOutputSlaves { get; set; }


        /// <summary>
        /// Setting the pending type rebuilds availableOutputNums and resets PendingOutput to its
        /// first entry, so a previously chosen number is dropped.
        /// </summary>
        public string PendingOutputType
        {
            get => _PendingOutputType; set 
            {
                _PendingOutputType = value;
                UpdateAvailableOutputNums();
            }
        }
        public string PendingOutput { get; set; }
        public string PendingOutputSlave { get; set; }

        /// <summary>
        /// Uses the entry at AnnotationIndex in the referenced object's Annotations. With no
        /// reference, the getter returns a new empty Annotation, and the setter stores nothing but
        /// still refreshes the display strings.
        /// </summary>
        public Annotation Annotation
        {
            get
            {
                if (OutputReference != null)
                {
                    return OutputReference.Annotations[AnnotationIndex];
                }

                return new Annotation("");
            }

            set
            {
                if (OutputReference != null)
                    OutputReference.Annotations[AnnotationIndex] = value;
                updateProperty("Annotation");        // For updating screen
                updateProperty("StringRepresentation");     // For updating ladder editor
            }
        }

        public PlcObject OutputReference
        {
            get
            {
                return _OutputReference;
            }

            set
            {
                if (_OutputReference != value)
                {
                    _OutputReference = value;
                    updateProperty("OutputReference");
                    // Annotation is read through the reference, so it is refreshed as well.
                    updateProperty("Annotation");
                }
            }
        }

        public string OutputType
        { 
            get => OutputStringTranslator.TranslateIntToLongString(OutputTypeNumeric);
            set => OutputTypeNumeric = OutputStringTranslator.TranslateLongStringToInt(value); 
        }

        public string OutputTypeShort
        {
            get => OutputStringTranslator.TranslateIntToShortString(OutputTypeNumeric);
            set { }
        }

        /// <summary>
        /// Stored in the engine per rung. The value is cast to byte, so only its low byte is kept.
        /// </summary>
        public int OutputTypeNumeric 
        {
            get => PlcEngine.plcDllGetRungAssociatedOutputType(parentRung.rungNum);

            set
            {
                PlcEngine.plcDllSetRungAssociatedOutputType(parentRung.rungNum, (byte)value);

                // The long, short and ladder strings are all derived from this number, so each one
                // is refreshed.
                updateProperty("OutputType");
                updateProperty("OutputTypeNumeric");
                updateProperty("OutputTypeShort");
                updateProperty("StringRepresentation");
            }
        }

        /// <summary>
        /// Finds the key whose long name equals PendingOutputType. If nothing matches,
        /// FirstOrDefault yields a default pair and the result is 0.
        /// </summary>
        public int PendingOutputTypeNumeric => PlcConstants.outputTypeLongDictionary.Where(x => x.Value.Equals(PendingOutputType)).FirstOrDefault().Key;

        private void UpdateAvailableOutputNums()
        {
            availableOutputNums.Clear();

            // A type missing from the dictionary gives 0 and leaves the list empty. Example: a
            // maximum of 4 fills the list with "1" to "4".
            int maxOutNum = PlcConstants.availableOutputNumsDictionary.GetValueOrDefault(PendingOutputTypeNumeric);
            
            for (int i = 1; i <= maxOutNum; i++)
                availableOutputNums.Add(i.ToString());

            // Selects the first entry, or none when the list is empty.
            PendingOutput = availableOutputNums.FirstOrDefault();
        }



        public int Output
        {
            get => PlcEngine.plcDllGetRungAssociatedOutput(parentRung.rungNum);

            set
            {
                PlcEngine.plcDllSetRungAssociatedOutput(parentRung.rungNum, (byte)value);
                updateProperty("Output");
            }
        }


        public string OutputSlave
        {
            get => PlcConstants.slaveNameDictionary.GetValueOrDefault(OutputSlaveNumeric);
            
            set => OutputSlaveNumeric = PlcConstants.slaveNameDictionary.Where(x => x.Value.Equals(value)).FirstOrDefault().Key;
        }

        public int OutputSlaveNumeric
        {
            get => PlcEngine.plcDllGetRungAssociatedOutputSlave(parentRung.rungNum);

            set
            {
                PlcEngine.plcDllSetRungAssociatedOutputSlave(parentRung.rungNum, (byte)value);
                updateProperty("OutputSlaveNumeric");
                updateProperty("StringRepresentation");
                updateProperty("OutputSlave");
            }
        }

        public bool IsEnergized
        {
            get => PlcEngine.plcDllRungIsEnergised(parentRung.rungNum) > 0;
            set { }
        }


        public RungBranchData OutputRungBitmap
        {
            get => _OutputRungBitmap;
            set
            {
                if (_OutputRungBitmap != value)
                {
                    _OutputRungBitmap = value;
                    updateProperty("OutputRungBitmap");
                }
            }
        }


        public string StringRepresentation
        {
            get
            {

                // Output 0 means no output is assigned and is shown as "--".
                if (Output == 0)
                {
                    return "--";
                }
                    
                // With a slave, for example slave 2 and output 3, the text is "2", then the
                // lower-cased short type, then "3". Without a slave it is the short type, a colon
                // and the number.
                if (OutputSlaveNumeric > 0)
                    return OutputSlaveNumeric.ToString() + OutputTypeShort.ToLower() + Output.ToString();
                else  
                    return OutputTypeShort + ":" + Output.ToString();
            }
        }

        /// <summary>
        /// The type is written first, then the number, which is the one-based position of
        /// PendingOutput in availableOutputNums. A value not in the list, such as "-" or null,
        /// gives IndexOf -1 and so writes output 0. The final call re-reads the engine and resets
        /// the pending fields.
        /// </summary>
        public override void pushPendingChanges()
        {
            OutputType = PendingOutputType;
            Output = availableOutputNums.IndexOf(PendingOutput) + 1;
            OutputSlave = PendingOutputSlave;
            updateConfigurationData();
        }

        public override void discardPendingChanges()
        {
            // Setting PendingOutputType first rebuilds availableOutputNums for the current type,
            // so Output - 1 indexes that fresh list. The indexer only succeeds when Output is
            // within the list length.
            PendingOutputType = OutputType;

            if (Output > 0)
                PendingOutput = availableOutputNums[Output - 1];
            else 
                PendingOutput = "-";

            PendingOutputSlave = OutputSlave;
        }

        public override void updateConfigurationData()
        {
            // Clicking it again should pull data from plc output wherever it may have been updated via forced register editing
            updateProperty("OutputType");
            updateProperty("Output");
            updateProperty("OutputSlave");
            discardPendingChanges();
        }

        /// <summary>
        /// Only the energised state changes while the PLC runs; configuration values are refreshed
        /// separately.
        /// </summary>
        public override void updateRuntimeData()
        {
            updateProperty("IsEnergized");
        }

        public PlcRungOutput(PlcRung parentRung)
        {
            // parentRung must be assigned before any engine-backed property is read, because they
            // all use parentRung.rungNum.
            this.parentRung = parentRung;

            availableOutputTypes = new List<string>();
            AvailableOutputSlaves = new List<string>();
            // Must exist before UpdateAvailableOutputNums and discardPendingChanges run, because
            // both clear or index it.
            availableOutputNums = new ObservableCollection<string>();
            OutputRungBitmap = new RungBranchData();

            // Type codes 0 to 16 and slave codes 0 to 9 are added in code order, so each entry's
            // list position equals its code.
            for (int i = 0; i<17; i++)
            {
                availableOutputTypes.Add(OutputStringTranslator.TranslateIntToLongString(i));
            }

            for (int i = 0; i <= 9; i++)
            {
                AvailableOutputSlaves.Add(PlcConstants.slaveNameDictionary.GetValueOrDefault(i));
            }

            UpdateAvailableOutputNums();

            // Loads the engine's current type, number and slave into the pending fields.
            discardPendingChanges();
        }
    }
}
