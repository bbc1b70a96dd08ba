/*
 * Connects the main window to one PlcModel instance. It exposes the model's collections and status
 * values and turns each menu and button action into a RelayCommand, most of which call straight
 * into the model. It also forwards chosen model PropertyChanged notifications under its own
 * property names. The constructor has to run in order: build the model, wire the commands and
 * handlers, pass the version check, and only then create the main window and the IO and memory
 * view models that share the model. Undo and redo counts come from the ActionManager singleton.
 * Resource usage flags are recomputed from UseCount values whenever the model signals IOResources.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using System.Diagnostics;

using PLCSim.Model;
using PLCSim.Utils;
using PLCSim.View;

namespace PLCSim.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// The single model for the session; the same reference goes to the IO, memory, input-edit
        /// and output-edit view models, so edits made there show up here.
        /// </summary>
        readonly PlcModel model;

        /// <summary>
        /// Stores the reference to the Main Window to allow accessing subcomponents outside the event controller.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Created once in the constructor after the version check; toggleIOWindow and
        /// toggleMemoryWindow reuse these instances instead of building new ones.
        /// </summary>
        private IOWindowViewModel ioWindowViewModel;
        private MemoryEditViewModel memoryEditViewModel;

        private bool showTimers = false;

        // ICommands
        public ICommand plcInputCommand { get; set; }
        public ICommand plcOutputCommand { get; set; }
        public ICommand plcRungExecuteCommand { get; set; }
        public ICommand plcRungTypeCommand { get; set; }

        public ICommand plcNewProjectCommand { get; set; }
        public ICommand plcImportConfigCommand { get; set; }
        public ICommand plcExportConfigCommand { get; set; }
        public ICommand plcExportMacroCommand { get; set; }
        public ICommand plcImportMacroCommand { get; set; }
        public ICommand plcLoadProjectCommand { get; set; }
        public ICommand plcSaveProjectCommand { get; set; }
        public ICommand plcSaveAsProjectCommand { get; set; }
        public ICommand openConfigOutputFolderCommand { get; set; }

        public ICommand copyRungCommand { get; set; }
        public ICommand pasteRungCommand { get; set; }
        public ICommand clearRungCommand { get; set; }
        public ICommand insertRungCommand { get; set; }
        public ICommand deleteRungCommand { get; set; }
        public ICommand newEmptyRungCommand { get; set; }
        public ICommand newMainRungCommand { get; set; }
        public ICommand newBranchRungCommand { get; set; }

        public ICommand switchRungTypeEmptyCommand { get; set; }
        public ICommand switchRungTypeMainCommand { get; set; }
        public ICommand switchRungTypeBranchCommand { get; set; }

        public ICommand runCommand { get; set; }
        public ICommand stopCommand { get; set; }
        public ICommand pauseCommand { get; set; }
        public ICommand debugCommand { get; set; }
        public ICommand debugStepCommand { get; set; }
        public ICommand debugRunCycleCommand { get; set; }

        public ICommand ioWindowCommand { get; set; }
        public ICommand memoryWindowCommand { get; set; }
        public ICommand aboutWindowCommand { get; set; }
        public ICommand supportCommand { get; set; }

        public ICommand undoCommand { get; set; }
        public ICommand redoCommand { get; set; }
        public ICommand pushUndoToStackCommand { get; set; }

        public ICommand insertCommentCommand { get; set; }
        public ICommand deleteInputCommand { get; set; }
        public ICommand exitApplicationCommand { get; set; }


        // ***GETTERS & SETTERS***
        public ObservableCollection<PlcRung> plcRungs => model.plcRungs;
        /// <summary>
        /// Like plcRungs above, each collection property returns the model's own
        /// ObservableCollection, so list bindings get the model's add and remove notifications
        /// directly and nothing here has to forward them.
        /// </summary>
        public ObservableCollection<PlcTimer> plcTimers => model.plcTimers;
        public ObservableCollection<PlcCounter> plcCounters => model.plcCounters;
        public ObservableCollection<PlcMacro> plcMacros => model.plcMacros;
        public ObservableCollection<PlcWorkBit> plcWorkBits => model.plcWorkBits;
        public ObservableCollection<PlcComparator> plcComparators => model.plcComparators;
        public ObservableCollection<PlcHoldBit> plcHoldBits => model.plcHoldBits;
        public ObservableCollection<PlcAlarm> plcAlarms => model.plcAlarms;
        public ObservableCollection<DigitalInput> plcDigitalInputs => model.plcDigitalInputs;
        public ObservableCollection<DigitalOutput> plcDigitalOutputs => model.plcDigitalOutputs;
        public ObservableCollection<SimulatedUnit> simulatedUnits => model.simulatedUnits;
        public RealTimeClock realTimeClock => model.realTimeClock;
        public ObservableCollection<AnalogOutputValue> plcAnalogOutputs => model.plcAnalogOutputs;

        public int RunStatus
        {
            get { return model.RunStatus; }
            // The setter writes to the model and notifies at once; if the model also raises
            // RunStatus, RunStatusPropertyChanged forwards it again, so a binding may see two
            // notifications for one change.
            set { model.RunStatus = value; updateProperty("RunStatus"); }
        }
        public int CurrentExecutedRung
        {
            // The model stores the zero-based index, the same value as rungNum, which indexes
            // plcRungs; adding 1 gives a display that counts from one, so index 4 shows as 5.
            get { return model.CurrentlyExecutedRung + 1; }
        }
        public int CurrentExecutionTime
        {
            get { return model.CurrentExecutionTime; }
        }
        public int undoStackCount
        {
            // Read from the ActionManager singleton rather than the model; the view hears about
            // changes only when the model raises undoStackCount or redoStackCount, which
            // StackCountPropertyChanged forwards.
            get { return ActionManager.Instance.undoStack.Count; }
        }
        public int redoStackCount
        {
            get { return ActionManager.Instance.redoStack.Count; }
        }
        public bool ShowTimers
        {
            get { return showTimers; }
            // Comparing first means that setting the same value again raises no PropertyChanged.
            set { if (showTimers != value)
                {
                    showTimers = value;
                    updateProperty("ShowTimers");
                }
            }
        }
        public string CurrentFileName
        {
            get { return model.CurrentFileName; }
        }
        public string PendingChanges
        {
            get
            {
                // Returns an asterisk while the model reports pending changes and an empty string
                // otherwise.
                if (model.PendingChanges)
                {
                    return "*";
                }
                else
                {
                    return "";
                }
            }
        }
        public string Version
        {
            get
            {
                // Built from the executing assembly's major and minor parts, with the minor part
                // padded to two digits, so a minor part of 7 prints as 07.
                return $"{Assembly.GetExecutingAssembly().GetName().Version.Major}.{Assembly.GetExecutingAssembly().GetName().Version.Minor:D2}";
            }
        }

        //=== GETTERS & SETTERS FOR OUTPUT USAGE FLAGS
        public bool timersInUse { get; set; } = false;
        /// <summary>
        /// These flags are plain auto-properties that raise no notification themselves;
        /// updateResourceUsageFlags recomputes all of them and then raises the notifications.
        /// </summary>
        public bool countersInUse { get; set; } = false;
        public bool macrosInUse { get; set; } = false;
        public bool workBitsInUse { get; set; } = false;
        public bool holdBitsInUse { get; set; } = false;
        public bool comparatorsInUse { get; set; } = false;
        public bool alarmsInUse { get; set; } = false;
        public bool simulatedUnitsInUse { get; set; } = false;
        public bool analogOutputsInUse { get; set; } = false;

        // END GETTERS & SETTERS FOR OUTPUT USAGE FLAGS



        public MainViewModel(string openFileString = "")
        {
            // The model is built first because every command lambda and property in this class
            // reads it; openFileString defaults to empty and is passed to PlcModel unchanged.
            model = new PlcModel(openFileString);

            //*****ICOMMANDS*******
            plcInputCommand = new RelayCommand(o => this.plcInputButtonPressed(o));
            // Commands that use o receive the binding's CommandParameter; RelayCommand passes the
            // string "<N/A>" when there is none, so the casts in the input, output, execute and
            // comment handlers rely on the view supplying the right object.
            plcOutputCommand = new RelayCommand(o => this.plcOutputButtonPressed(o));
            plcRungExecuteCommand = new RelayCommand(o => this.plcRungExecuteButtonPressed(o));
            plcRungTypeCommand = new RelayCommand(o => model.plcRungTypeChanged(o));
            plcNewProjectCommand = new RelayCommand(o => model.newPlcProject());
            plcImportConfigCommand = new RelayCommand(o => model.loadPlcConfigFile());
            plcImportMacroCommand = new RelayCommand(o => model.loadPlcMacroFile());
            plcExportConfigCommand = new RelayCommand(o => model.exportPlcConfigFile());
            plcExportMacroCommand = new RelayCommand(o => model.exportPlcMacroFile());
            plcLoadProjectCommand = new RelayCommand(o => model.loadPlcProjectFile());
            plcSaveProjectCommand = new RelayCommand(o => model.plcSaveProject());
            plcSaveAsProjectCommand = new RelayCommand(o => model.plcSaveProjectAsNew());
            openConfigOutputFolderCommand = new RelayCommand(o => model.openOutputFolder());

            copyRungCommand = new RelayCommand(o => model.copyRung(o));
            pasteRungCommand = new RelayCommand(o => model.pasteRung(o));
            deleteRungCommand = new RelayCommand(o => model.deleteRung(o));
            clearRungCommand = new RelayCommand(o => model.clearRung(o));
            // The three insert commands share one model method and differ only in the plcRungTypes
            // value passed as an int; the switch commands below follow the same pattern.
            newEmptyRungCommand = new RelayCommand(o => model.insertNewRung(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.unused));
            newMainRungCommand = new RelayCommand(o => model.insertNewRung(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.main));
            newBranchRungCommand = new RelayCommand(o => model.insertNewRung(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.branch));
            switchRungTypeEmptyCommand = new RelayCommand(o => model.switchRungType(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.unused));
            switchRungTypeMainCommand = new RelayCommand(o => model.switchRungType(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.main));
            switchRungTypeBranchCommand = new RelayCommand(o => model.switchRungType(o, (int)PLCSim.Utils.PlcConstants.plcRungTypes.branch));

            runCommand = new RelayCommand(o => model.plcRun());
            stopCommand = new RelayCommand(o => model.plcStop());
            pauseCommand = new RelayCommand(o => model.plcPause());
            debugCommand = new RelayCommand(o => model.plcDebug());
            debugStepCommand = new RelayCommand(o => model.plcStep());
            debugRunCycleCommand = new RelayCommand(o => model.plcRunCycle(o));

            ioWindowCommand = new RelayCommand(o => this.toggleIOWindow());
            memoryWindowCommand = new RelayCommand(o => this.toggleMemoryWindow());
            aboutWindowCommand = new RelayCommand(o => this.aboutWindowButtonPressed(o));
            supportCommand = new RelayCommand(o => this.openSupportPage());

            insertCommentCommand = new RelayCommand(o => model.insertRungComment((PlcRung)o));
            // Undo and redo go to the ActionManager singleton, not the model; the counts shown
            // come back through StackCountPropertyChanged.
            undoCommand = new RelayCommand(o => ActionManager.Instance.undoAction());
            redoCommand = new RelayCommand(o => ActionManager.Instance.redoAction());

            exitApplicationCommand = new RelayCommand(o => this.model.exitApplication());

            //******

            // Property changed event handlers
            model.PropertyChanged += new PropertyChangedEventHandler(RunStatusPropertyChanged);
            // All eight handlers hang on the same event and each filters on a different
            // PropertyName, so every model notification passes through all of them and at most one
            // acts on it.
            model.PropertyChanged += new PropertyChangedEventHandler(RunTimePropertyChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(StackCountPropertyChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(CurrentRungPropertyChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(CurrentFileNameChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(PendingChangesChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(IOResourcesChanged);
            model.PropertyChanged += new PropertyChangedEventHandler(MessageTextChanged);

            // If the model's version check fails, the constructor stops here: no main window is
            // created or shown, and mainWindow and both child view models stay unset.
            if (!model.checkPlcVersion())
            {
                return;
            }

            mainWindow = new MainWindow(this);
            // Both child view models get the same model, so their windows read and write the
            // collections exposed above.
            ioWindowViewModel = new IOWindowViewModel(model);
            memoryEditViewModel = new MemoryEditViewModel(model);

            // The flags are computed before the window is shown, so its first layout reads current
            // values rather than the false defaults.
            updateResourceUsageFlags();

            mainWindow.Show();
        }

        private void plcInputButtonPressed(object sender)
        {
            // The cast expects the command parameter to be the clicked PlcRungInput; the new view
            // model receives both the model and that input, and the local is not used afterwards.
            PlcRungInput target = (PlcRungInput)sender;
            InputEditViewModel inputPopup = new InputEditViewModel(model, target);
        }
        private void plcOutputButtonPressed(object sender)
        {
            PlcRungOutput target = (PlcRungOutput)sender;
            // OutputEditViewModel shows its window modally from its constructor, so this call
            // returns only after that dialog closes.
            OutputEditViewModel outputPopup = new OutputEditViewModel(model, target);
        }
        private void aboutWindowButtonPressed(object sender)
        {
            AboutWindowViewModel aboutPopup = new AboutWindowViewModel();
        }
        private void plcRungExecuteButtonPressed(object sender)
        {
            PlcRung currentRung = (PlcRung)sender;
            // The current rung is set before executeRung runs, so anything that reads
            // CurrentlyExecutedRung during execution sees this rung. The energized state is
            // queried only after the rung has run. If the model raises CurrentlyExecutedRung here,
            // CurrentRungPropertyChanged also scrolls the window to it.
            model.CurrentlyExecutedRung = currentRung.rungNum;

            model.executeRung(currentRung);
            model.getRungEnergizedState(currentRung);
        }
        private void openSupportPage()
        {
            using Process p = new();
            // UseShellExecute lets the operating system open the address with its default handler;
            // disposing the Process when the method ends releases only this object, not the
            // program it started.
            p.StartInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = "https://www.plcvendor.example/plc-support.html"
            };
            p.Start();

        }

        private void RunStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RunStatus")
                updateProperty("RunStatus");
        }
        private void RunTimePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentExecutionTime")
                updateProperty("CurrentExecutionTime");
        }
        private void StackCountPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "undoStackCount")
                updateProperty("undoStackCount");
            if (e.PropertyName == "redoStackCount")
                updateProperty("redoStackCount");
        }
        private void CurrentRungPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentlyExecutedRung")
            {
                // ScrollToRung gets the model's zero-based index from the sender, while the
                // CurrentExecutedRung notification serves the one-based value for display.
                mainWindow.ScrollToRung(((PlcModel)sender).CurrentlyExecutedRung);
                updateProperty("CurrentExecutedRung");
            }
        }
        private void CurrentFileNameChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFileName")
                updateProperty("CurrentFileName");
        }
        private void PendingChangesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingChanges")
                updateProperty("PendingChanges");
        }
        private void IOResourcesChanged(object sender, PropertyChangedEventArgs e)
        {
            // IOResources is not a property of this class; the name works only as a signal to
            // recompute the usage flags, and OutputEditViewModel raises it after saving.
            if (e.PropertyName == "IOResources")
                updateResourceUsageFlags();
        }
        private void MessageTextChanged(object sender, PropertyChangedEventArgs e)
        {
            // The message is shown with ShowDialog, so the code that raised errorMessageString
            // stays blocked until the user closes the error window.
            if (e.PropertyName == "errorMessageString")
                displayErrorMessage(model.errorMessageString);
        }
        public bool exitApplication()
        {
            // Passes the model's confirmation answer back to the caller; unlike
            // exitApplicationCommand, which calls model.exitApplication, it takes no other action.
            return model.confirmExitApplication();
        }
        private void toggleIOWindow()
        {
            ioWindowViewModel.toggleWindow();
        }
        private void toggleMemoryWindow()
        {
            memoryEditViewModel.toggleWindow();
        }
        /// <summary>
        /// For each collection the flag is reset to false and set true at the first element whose
        /// UseCount is above zero, so an empty collection, or one whose counts are all zero, leaves
        /// it false. For example, timers with counts 0, 0 and 2 set timersInUse at the third timer
        /// and the loop stops there.
        /// </summary>
        public void updateResourceUsageFlags()
        {
            // Check the timers
            timersInUse = false;
            foreach (var timer in plcTimers)
            {
                if (timer.UseCount > 0)
                {
                    timersInUse = true;
                    break;
                }
            }

            // Check the Counters
            countersInUse = false;
            foreach (var counter in plcCounters)
            {
                if (counter.UseCount > 0)
                {
                    countersInUse = true;
                    break;
                }
            }

            // Check the Macros
            macrosInUse = false;
            foreach (var macro in plcMacros)
            {
                if (macro.UseCount > 0)
                {
                    macrosInUse = true;
                    break;
                }
            }

            // Check the Work Bits
            workBitsInUse = false;
            foreach (var workBit in plcWorkBits)
            {
                if (workBit.UseCount > 0)
                {
                    workBitsInUse = true;
                    break;
                }
            }

            // Check the Hold Bits
            holdBitsInUse = false;
            foreach (var holdBit in plcHoldBits)
            {
                if (holdBit.UseCount > 0)
                {
                    holdBitsInUse = true;
                    break;
                }
            }

            // Check the Comparators
            comparatorsInUse = false;
            foreach (var comparator in plcComparators)
            {
                if (comparator.UseCount > 0)
                {
                    comparatorsInUse = true;
                    break;
                }
            }

            // Check the alarms
            alarmsInUse = false;
            foreach (var alarm in plcAlarms)
            {
                if (alarm.UseCount > 0)
                {
                    alarmsInUse = true;
                    break;
                }
            }

            // Check the simulated units
            simulatedUnitsInUse = false;
            // This loop has no break because each simulated unit must still get its UseCount
            // notification below, even after the flag is already true.
            foreach(var simUnit in simulatedUnits)
            {
                if(simUnit.UseCount > 0)
                {
                    simulatedUnitsInUse = true;
                }
                // Ensure the SimUnit UI is updated to match the use count and not the actual value in memory
                simUnit.updateProperty("UseCount");
            }

            // Check the Analog Outputs
            analogOutputsInUse = false;
            foreach (var analogOutput in plcAnalogOutputs)
            {
                if (analogOutput.UseCount > 0)
                {
                    analogOutputsInUse = true;
                    break;
                }
            }

            // Send PropertyChanged informatin
            updateProperty("timersInUse");
            // Because the flags are auto-properties, these explicit notifications, including
            // timersInUse just above, are what make bindings refresh; all nine are raised even
            // when a value did not change.
            updateProperty("countersInUse");
            updateProperty("macrosInUse");
            updateProperty("workBitsInUse");
            updateProperty("holdBitsInUse");
            updateProperty("comparatorsInUse");
            updateProperty("alarmsInUse");
            updateProperty("simulatedUnitsInUse");
            updateProperty("analogOutputsInUse");
        }

        public void openProjectOnStartup(string path)
        {
            // Uses the model overload that takes a path, whereas plcLoadProjectCommand calls the
            // overload with no arguments.
            model.loadPlcProjectFile(path);
        }
        private void displayErrorMessage(string message)
        {
            ErrorWindow errorPopup = new ErrorWindow(message);
            errorPopup.ShowDialog();
        }
    }
}
