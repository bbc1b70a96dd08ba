/*
 * Edits one rung output through a modal dialog and keeps the changes in the output's pending
 * fields until the user saves or discards them. The constructor wires the commands, stores the
 * model and output, resolves the object the pending selection points at, and shows the window
 * modally, so it returns only after the dialog closes. Changing the pending type or number
 * resolves NextOutputObj again. Saving records an undo step, commits both the output and that
 * object, and signals IOResources to the model. OutputStringTranslator converts output type
 * numbers to their short and long names and back through PlcConstants dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using PLCSim.Model;
using PLCSim.Utils;
using PLCSim.View;


namespace PLCSim.ViewModels
{
    class OutputEditViewModel : BaseViewModel
    {
        private OutputEditWindow outputEditWindow;
        private PlcModel model;
        // Getters and Setters
        public PlcRungOutput output { get; set; } // model version
        public string PendingOutputType
        {
            get
            {
                return output.PendingOutputType;
            }
            set
            {
                // Changing the type resets the number to "1" and the slave to "Local" before the
                // lookup runs, so the selection starts at entry 1 of the new type.
                output.PendingOutputType = value;
                output.PendingOutput = "1";
                output.PendingOutputSlave = "Local";
                outputTypeSelectionChanged();
                updateProperty("PendingOutputType");
                updateProperty("PendingOutput");
            }
        }
        public string PendingOutput
        {
            get
            {
                return output.PendingOutput;
            }
            set
            {
                // The value is a one-based number stored as text, or "-" for none; "3" makes the
                // lookup use index 2 of the chosen collection.
                output.PendingOutput = value;
                outputTypeSelectionChanged();
                updateProperty("PendingOutput");
            }
        }
        /// <summary>
        /// Holds the timer, counter, macro or analog output that the pending selection points at,
        /// so its own pending edits are committed or discarded together with the output.
        /// </summary>
        private PlcObject _NextOutputObj;
        public PlcObject NextOutputObj
        {
            get
            {
                return _NextOutputObj;
            }
            set
            {
                _NextOutputObj = value;
                updateProperty("NextOutputObj");
            }
        }


        // Commands
        public ICommand discardChangesCommand { get; set; }
        public ICommand saveChangesCommand { get; set; }


        public OutputEditViewModel(PlcModel model, PlcRungOutput outputContext)
        {
            // Setup Commands
            saveChangesCommand = new RelayCommand(o => saveChanges());
            discardChangesCommand = new RelayCommand(o => discardChanges());

            // Save references
            this.model = model;
            this.output = outputContext;  

            // Load the object referenced by the pending output
            outputTypeSelectionChanged();

            // Create window
            outputEditWindow = new OutputEditWindow();
            // The lookup above runs first, so NextOutputObj already has a value for the first
            // display; ShowDialog then blocks the constructor until the window closes.
            outputEditWindow.DataContext = this;
            outputEditWindow.ShowDialog();
        }

        private void saveChanges()
        {
            // The undo entry is pushed before any rung or output field is changed.
            ActionManager.Instance.pushNewActionToUndoStack();
            // Checking if this is an edit to an empty rung in the middle of a macro
            // If so, pre-load the new rung to be the same as the previous rung (macro continuation)
            if ((output.parentRung.RungTypeNumeric == 0) && (output.PendingOutput != "-") && (output.parentRung.rungNum > 0) && (model.plcRungs[output.parentRung.rungNum - 1].RungTypeNumeric == (int)PlcConstants.plcRungTypes.main))
            {
                //Loop through and copy the last rungs inputs into the current emptuy rugn
                for (int pendingInputCounter = 0; pendingInputCounter < 3; pendingInputCounter++)
                {
                    // The rungNum > 0 test keeps rungNum - 1 a valid index; for rung 7, input
                    // slots 0 to 2 take their type, input and slave from plcRungs[6].
                    output.parentRung.inputs[pendingInputCounter].InputTypeNumeric = model.plcRungs[output.parentRung.rungNum - 1].inputs[pendingInputCounter].InputTypeNumeric;
                    output.parentRung.inputs[pendingInputCounter].Input = model.plcRungs[output.parentRung.rungNum - 1].inputs[pendingInputCounter].Input;
                    output.parentRung.inputs[pendingInputCounter].InputSlaveNumeric = model.plcRungs[output.parentRung.rungNum - 1].inputs[pendingInputCounter].InputSlaveNumeric;
                }
            }
            // Every save sets the parent rung's type to main, whatever it was before.
            output.parentRung.RungTypeNumeric = (int)PlcConstants.plcRungTypes.main;

            // Overwrite the output logic
            output.pushPendingChanges();
            // The linked object is committed after the output and only when one has been resolved.
            if (NextOutputObj != null)
            {
                NextOutputObj.pushPendingChanges();
            }
            // Runs after both commits, so it receives the output with its pending values already
            // pushed.
            model.assignOutputObjectReference(output);

            // Update the ResourceUse list on the main window
            model.updateProperty("IOResources");

            closeWindow();
        }
        private void discardChanges()
        {
            output.discardPendingChanges();
            if (NextOutputObj != null)
                NextOutputObj.discardPendingChanges();
            closeWindow();
        }
        private void closeWindow()
        {
            this.outputEditWindow.Close();
        }
        private void outputTypeSelectionChanged()
        {
            // Nothing to look up when there is no valid selection
            if (PendingOutput == "-" || PendingOutput == null)
            {
                return;
            }

            // Adding new options? Add a new case or remove this logic
            switch (output.PendingOutputTypeNumeric)
            {

                case (int)PlcConstants.plcOutputTypes.timer:
                    // A value that is not a whole number makes int.Parse throw, and "0" or a
                    // number above the collection's count throws on indexing.
                    NextOutputObj = model.plcTimers[int.Parse(PendingOutput) - 1];
                    break;
                case (int)PlcConstants.plcOutputTypes.counter:
                    NextOutputObj = model.plcCounters[int.Parse(PendingOutput) - 1];
                    break;
                case (int)PlcConstants.plcOutputTypes.macro:
                    NextOutputObj = model.plcMacros[int.Parse(PendingOutput) - 1];
                    break;
                case (int)PlcConstants.plcOutputTypes.analogOut:
                    NextOutputObj = model.plcAnalogOutputs[int.Parse(PendingOutput) - 1];
                    break;

                default:
                    // Any other type gets a new PlcObject that no model collection holds, so
                    // NextOutputObj is not null but refers to nothing in the model.
                    NextOutputObj = new PlcObject();
                    break;

            }
            // NextOutputObj's setter has already raised its own notification; this one refreshes
            // the PendingOutputType bindings.
            updateProperty("PendingOutputType");
        }
    }
    public static class OutputStringTranslator
    {
        public static string TranslateIntToShortString(int translateSrc)
        {
            return PlcConstants.outputTypeShortDictionary.GetValueOrDefault(translateSrc);
        }
        public static string TranslateIntToLongString(int translateSrc)
        {
            return PlcConstants.outputTypeLongDictionary.GetValueOrDefault(translateSrc);
        }
        public static int TranslateShortStringToInt(string translateSrc)
        {
            // An unmatched name gives the default KeyValuePair, so the result is 0; the long-name
            // version below behaves the same way.
            return PlcConstants.outputTypeShortDictionary.FirstOrDefault(x => x.Value.Equals(translateSrc)).Key;
        }
        public static int TranslateLongStringToInt(string translateSrc)
        {
            return PlcConstants.outputTypeLongDictionary.FirstOrDefault(x => x.Value.Equals(translateSrc)).Key;
        }

    }
}
