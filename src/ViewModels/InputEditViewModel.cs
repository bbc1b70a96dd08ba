/*
 * Drives the modal dialog for editing one rung input. Edits go to pending fields on the
 * PlcRungInput and, for alarm and comparator inputs, on the linked object held in NextInputObj.
 * saveChanges commits both and refreshes the model, while discardChanges reverts them. Because the
 * constructor calls ShowDialog, it returns only once the dialog has closed. InputStringTranslator
 * converts between numeric input types and their short or long names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PLCSim.View;
using PLCSim.Model;
using PLCSim.Utils;
using System.Windows.Input;

namespace PLCSim.ViewModels
{
    class InputEditViewModel : BaseViewModel
    {
        private InputEditWindow inputEditWindow;
        private PlcModel model;
        public PlcRungInput input { get; set; }

        public ICommand saveChangesCommand { get; set; }
        public ICommand discardChangesCommand { get; set; }
        public ICommand deleteInputCommand { get; set; }

        public bool pendingInputInv
        {
            get { return input.PendingInputInv; }
            set { input.PendingInputInv = value; }
        }

        private PlcObject _NextInputObj;
        public PlcObject NextInputObj
        {
            get { return _NextInputObj; }
            set
            {
                if (_NextInputObj != value)
                {
                    _NextInputObj = value;
                    updateProperty("NextInputObj");
                }
            }
        }
        public string PendingInputType
        {
            get { 
                return input.PendingInputType; 
            }
            set { 
                input.PendingInputType = value;
                // Changing the type resets the selection to number "1" on the "Local" slave, then
                // re-resolves the linked object for that pair.
                input.PendingInput = "1";
                input.PendingInputSlave = "Local";
                updateProperty("PendingInputTypeNumeric");
                updateProperty("PendingInput");
                inputTypeSelectionChanged();
            }
        }
        public int PendingInputTypeNumeric
        {
            get {
                return input.PendingInputTypeNumeric;
            }
        }
        public string PendingInput
        {
            get { 
                return input.PendingInput; 
            }
            set { 
                input.PendingInput = value;
                inputTypeSelectionChanged();
                updateProperty("PendingInput"); 
            }
        }

        public InputEditViewModel(PlcModel model, PlcRungInput input)
        {
            saveChangesCommand = new RelayCommand(o => saveChanges());
            discardChangesCommand = new RelayCommand(o => discardChanges());
            deleteInputCommand = new RelayCommand(o => deleteInput());

            this.model = model;
            this.input = input;

            // Resolves the linked object before the window is created, so the first bindings
            // already see it.
            inputTypeSelectionChanged();

            inputEditWindow = new View.InputEditWindow
            {
                DataContext = this
            };
            inputEditWindow.ShowDialog();
        }

        private void saveChanges()
        {
            if (input.parentRung.RungTypeNumeric == 0) input.parentRung.RungTypeNumeric = 1;
            // The linked object's changes are applied first, then an undo action is pushed, then
            // the input's own pending changes; branch flags and the input's object reference are
            // recomputed only after the input holds its new values.
            NextInputObj?.pushPendingChanges();
            ActionManager.Instance.pushNewActionToUndoStack();
            input.pushPendingChanges();
            model.updatePlcBranchFlags();
            model.assignInputObjectReference(input);
            model.updateProperty("IOResources");
            closeWindow();
        }

        private void discardChanges()
        {
            input.discardPendingChanges();
            // Both pending sets are reverted before closing, mirroring what saveChanges commits.
            NextInputObj?.discardPendingChanges();
            closeWindow();
        }

        private void deleteInput()
        { 
            // Deletion happens only on Yes; otherwise the dialog stays open.
            if(MessageBox.Show("Delete Input?", "Confirm Deletion", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                model.deleteRungInput(input);
                closeWindow();
            }
        }

        private void closeWindow()
        {
            inputEditWindow.Close();
        }

        private void inputTypeSelectionChanged()
        {
            // A "-" or null selection leaves NextInputObj unchanged.
            if (PendingInput == "-" || PendingInput == null) return;

            switch (input.PendingInputTypeNumeric)
            {
                case 22:
                    // Selections are 1-based, so PendingInput "3" picks plcAlarms[2].
                    NextInputObj = model.plcAlarms[int.Parse(PendingInput) - 1];
                    break;
                case 24:
                    NextInputObj = model.plcComparators[int.Parse(PendingInput) - 1];
                    break;
                default:
                    // Other types get a fresh PlcObject, so save and discard act on an empty
                    // placeholder rather than a stale alarm or comparator.
                    NextInputObj = new PlcObject();
                    return;
            }
        }
    }
    public static class InputStringTranslator
    {
        public static string TranslateIntToShortString(int translateSrc)
        {
            // A missing key gives null, the default for a string.
            return PlcConstants.inputTypeShortDictionary.GetValueOrDefault(translateSrc);
        }
        public static string TranslateIntToLongString(int translateSrc)
        {
            return PlcConstants.inputTypeLongDictionary.GetValueOrDefault(translateSrc);
        }
        public static Int32 TranslateShortStringToInt(string translateSrc)
        {
            // Reverse lookup by scanning values; the first match wins, and no match yields a key
            // of 0.
            return PlcConstants.inputTypeShortDictionary.FirstOrDefault(x => x.Value.Equals(translateSrc)).Key;
        }
        public static Int32 TranslateLongStringToInt(string translateSrc)
        {
            return PlcConstants.inputTypeLongDictionary.FirstOrDefault(x => x.Value.Equals(translateSrc)).Key;
        }
    }
}
