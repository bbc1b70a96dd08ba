/*
 * Mirrors the native controller engine in observable collections of rungs and objects that the UI
 * binds to, and drives project files, rung edits and scans through it. Most edits push an undo
 * snapshot through the action manager, change the engine, and then call reloadPlcProgram. That
 * call refreshes every object from the engine, links each rung slot to the object its numbers
 * name, and recounts uses from zero. Project loads and comment shifts set disableActionSaveStates
 * around their writes, so the setters they trigger record no undo steps. Running is an async loop
 * on the UI thread that scanLoopNumber ends, while stepping and cycle runs move
 * CurrentlyExecutedRung through the rungs in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using PLCSim.Utils;
using PLCSim.ViewModels;
using static PLCSim.Utils.PlcConstants;

namespace PLCSim.Model
{
    /// <summary>
    /// The program's model: every rung and object of the controller, the project files, rung
    /// editing and the execution of the program. The engine holds the configuration and live
    /// state; the model holds the comments, macros and annotations.
    /// </summary>
    public class PlcModel : BaseViewModel
    {
        /// <summary>
        /// RunStatus holds one of these four values: plcRun sets running, and endScans sets the
        /// other three while ending any scan loop.
        /// </summary>
        public const int runStatusStopped = 0;
        public const int runStatusRunning = 1;
        public const int runStatusPaused = 2;
        public const int runStatusDebugging = 3;

        /// <summary>
        /// Milliseconds between the starts of two scans. Each scan is one timer tick, so this sets
        /// how fast simulated time runs.
        /// </summary>
        public const int scanPeriod = 100;

        /// <summary>
        /// The oldest build of the controller core that this program works with.
        /// </summary>
        public const int requiredPlcBuildNumber = 1;

        /// <summary>
        /// Each filter is pairs of a shown label and a pattern, separated by bars as FileDialog
        /// expects, with an all-files choice last.
        /// </summary>
        private const string projectFileFilter = "PLC project (*.plcproj)|*.plcproj|All files (*.*)|*.*";
        private const string configFileFilter = "Configuration file (*.cnfg)|*.cnfg|All files (*.*)|*.*";
        private const string macroFileFilter = "Macro file (*.asm)|*.asm|All files (*.*)|*.*";
        /// <summary>
        /// Placeholder that insertRungComment gives a rung whose comment is empty; a rung that
        /// already has a comment keeps it.
        /// </summary>
        private const string newRungComment = "Comment";

        private int _RunStatus;
        private int _CurrentlyExecutedRung;
        private int _CurrentExecutionTime;
        private string _CurrentFileName;
        private bool _PendingChanges;
        private string _errorMessageString;

        /// <summary>
        /// Raised to end the scan loop that is running; each loop checks it holds its own number.
        /// </summary>
        private int scanLoopNumber;
        /// <summary>
        /// Full path of the folder of the last config or macro export; it stays null until the
        /// first export, and until then openOutputFolder uses the project's folder.
        /// </summary>
        private string lastExportFolder;

        /// <summary>
        /// Each collection is built once in the constructor with one object per engine index. Rungs
        /// are indexed from 0 by rungNum, while rung inputs and outputs number their targets from
        /// 1, so a target's position here is its number minus one.
        /// </summary>
        public ObservableCollection<PlcRung> plcRungs { get; set; }
        public ObservableCollection<PlcTimer> plcTimers { get; set; }
        public ObservableCollection<PlcCounter> plcCounters { get; set; }
        public ObservableCollection<PlcMacro> plcMacros { get; set; }
        public ObservableCollection<PlcWorkBit> plcWorkBits { get; set; }
        public ObservableCollection<PlcHoldBit> plcHoldBits { get; set; }
        public ObservableCollection<PlcComparator> plcComparators { get; set; }
        public ObservableCollection<PlcAlarm> plcAlarms { get; set; }
        public ObservableCollection<AnalogOutputValue> plcAnalogOutputs { get; set; }
        /// <summary>
        /// Unit 0's inputs and outputs are also exposed as plcDigitalInputs and plcDigitalOutputs;
        /// a slave number from a rung slot indexes this list directly.
        /// </summary>
        public ObservableCollection<SimulatedUnit> simulatedUnits { get; set; }
        public ObservableCollection<DigitalInput> plcDigitalInputs { get; set; }
        public ObservableCollection<DigitalOutput> plcDigitalOutputs { get; set; }
        public RealTimeClock realTimeClock { get; set; }

        public int RunStatus
        {
            get => _RunStatus;
            set
            {
                _RunStatus = value;
                updateProperty("RunStatus");
            }
        }

        /// <summary>
        /// The debugger executes this rung next; plcDebug, plcStep and plcRunCycle keep it on a
        /// rung in use, or on 0 when no rung is in use.
        /// </summary>
        public int CurrentlyExecutedRung
        {
            get => _CurrentlyExecutedRung;
            set
            {
                _CurrentlyExecutedRung = value;
                updateProperty("CurrentlyExecutedRung");
            }
        }

        /// <summary>
        /// How long the last scan took, in milliseconds.
        /// </summary>
        public int CurrentExecutionTime
        {
            get => _CurrentExecutionTime;
            set
            {
                _CurrentExecutionTime = value;
                updateProperty("CurrentExecutionTime");
            }
        }

        public string CurrentFileName
        {
            get => _CurrentFileName;
            set
            {
                _CurrentFileName = value;
                updateProperty("CurrentFileName");
            }
        }

        /// <summary>
        /// A successful load or save clears it; confirmExitApplication asks to save only while it
        /// is true.
        /// </summary>
        public bool PendingChanges
        {
            get => _PendingChanges;
            set
            {
                _PendingChanges = value;
                updateProperty("PendingChanges");
            }
        }

        /// <summary>
        /// checkPlcVersion sets it when the core library is too old.
        /// </summary>
        public string errorMessageString
        {
            get => _errorMessageString;
            set
            {
                _errorMessageString = value;
                updateProperty("errorMessageString");
            }
        }

        /// <summary>
        /// The engine is initialised first because updatePlcBranchFlags and the rungs' properties
        /// read it. The action manager gets this model before anything can push an undo step. Fully
        /// qualified PlcConstants names are used where a property here has the same name as the
        /// constant.
        /// </summary>
        public PlcModel(string openFileString)
        {
            PlcEngine.plcDllInit();
            ActionManager.Instance.ModelRef = this;

            plcRungs = createObjects(PlcConstants.plcRungs, i => new PlcRung(i));
            plcTimers = createObjects(PlcConstants.plcTimers, i => new PlcTimer(i));
            plcCounters = createObjects(PlcConstants.plcCounters, i => new PlcCounter(i));
            plcMacros = createObjects(macros, i => new PlcMacro(i));
            plcWorkBits = createObjects(bits, i => new PlcWorkBit(i));
            plcHoldBits = createObjects(holdBits, i => new PlcHoldBit(i));
            plcComparators = createObjects(PlcConstants.plcComparators, i => new PlcComparator(i));
            plcAlarms = createObjects(PlcConstants.plcAlarms, i => new PlcAlarm(i));
            plcAnalogOutputs = createObjects(analogOutputs, i => new AnalogOutputValue(i));
            // One unit for index 0 plus one for each slave number from 1 to maxSlaves.
            simulatedUnits = createObjects(maxSlaves + 1, i => new SimulatedUnit(i));
            realTimeClock = new RealTimeClock();
            // These are the very collections of unit 0, not copies, so both names reach one set of
            // objects.
            plcDigitalInputs = simulatedUnits[0].DigitalInputs;
            plcDigitalOutputs = simulatedUnits[0].DigitalOutputs;

            CurrentFileName = "";
            // Starts with empty undo stacks and sets the branch lines of the empty rungs before
            // any project is opened.
            resetUndoHistory();
            updatePlcBranchFlags();

            if (!string.IsNullOrEmpty(openFileString))
                loadPlcProjectFile(openFileString);
        }

        /// <summary>
        /// Passes each object its index, 0 to count-1; a count of 0 gives an empty collection.
        /// </summary>
        private static ObservableCollection<T> createObjects<T>(int count, Func<int, T> create)
        {
            return new ObservableCollection<T>(Enumerable.Range(0, count).Select(create));
        }

        /// <summary>
        /// Every object that rungs refer to, the units' I/O included.
        /// </summary>
        private IEnumerable<PlcObject> plcObjects()
        {
            // The chain is lazy, so each enumeration walks the current collections. Rungs and
            // their slots are not part of it; reloadPlcProgram and updateRuntimeData visit those
            // separately.
            return plcTimers.Concat<PlcObject>(plcCounters).Concat(plcMacros).Concat(plcWorkBits)
                .Concat(plcHoldBits).Concat(plcComparators).Concat(plcAlarms).Concat(plcAnalogOutputs)
                .Concat(simulatedUnits)
                .Concat(simulatedUnits.SelectMany(unit => unit.DigitalInputs.Concat<PlcObject>(unit.DigitalOutputs)
                                                              .Concat(unit.ADCInputs).Concat(unit.DACOutputs)));
        }

        /// <summary>
        /// Example: a core that reports build 0 against a required 1 fails, and build 1 or later
        /// passes.
        /// </summary>
        public bool checkPlcVersion()
        {
            int buildNumber = PlcEngine.plcGetBuildNumber();
            if (buildNumber < requiredPlcBuildNumber)
            {
                errorMessageString = $"The controller core library is build {buildNumber}; this program needs build {requiredPlcBuildNumber} or newer.";
                return false;
            }
            return true;
        }

        //=== PROJECT FILES

        public void newPlcProject()
        {
            // A project with no configuration lines: the engine and the notes are only emptied.
            openProject("<PLCProj><PLCConfig /></PLCProj>", "");
        }

        /// <summary>
        /// Nothing happens when the user cancels the dialog.
        /// </summary>
        public void loadPlcProjectFile()
        {
            string path = askFilePath(new OpenFileDialog(), projectFileFilter);
            if (path != null)
                loadPlcProjectFile(path);
        }

        /// <summary>
        /// The whole file is read as text, so a missing or unreadable file throws here before the
        /// engine is touched.
        /// </summary>
        public void loadPlcProjectFile(string path)
        {
            openProject(File.ReadAllText(path), path);
        }

        /// <summary>
        /// Loads a project into the engine and the model without recording undo steps, and starts
        /// a new undo history. A project that fails to load puts the previous one back.
        /// </summary>
        private void openProject(string projectXml, string fileName)
        {
            // Snapshots stay off for every setter the load triggers, the rollback included.
            ActionManager.Instance.disableActionSaveStates = true;
            // The current project is captured before anything changes, so a failed load can put it
            // back.
            string previousProject = ConfigurationManager.getProjectConfigurationString(this);
            bool loaded = ConfigurationManager.loadProjectConfiguration(this, projectXml);
            if (!loaded)
                ConfigurationManager.loadProjectConfiguration(this, previousProject);
            // Runs on both paths, so the model matches whatever the engine holds now.
            reloadPlcProgram();
            // Snapshots are turned back on before the early return, so a failed load does not
            // leave them off.
            ActionManager.Instance.disableActionSaveStates = false;
            // A failed load keeps the old file name, pending flag and undo history.
            if (!loaded)
                return;
            resetUndoHistory();
            CurrentFileName = fileName;
            PendingChanges = false;
        }

        public void plcSaveProject()
        {
            // A project with no file name yet goes through Save As.
            if (string.IsNullOrEmpty(CurrentFileName))
                plcSaveProjectAsNew();
            else
                plcSaveProject(CurrentFileName);
        }

        public void plcSaveProjectAsNew()
        {
            string path = askFilePath(new SaveFileDialog(), projectFileFilter);
            if (path != null)
                plcSaveProject(path);
        }

        public void plcSaveProject(string path)
        {
            // Writes the same XML string that openProject restores from. A failed write throws
            // before the path is recorded and before PendingChanges is cleared.
            File.WriteAllText(path, ConfigurationManager.getProjectConfigurationString(this));
            CurrentFileName = path;
            PendingChanges = false;
        }

        /// <summary>
        /// Leaves the engine holding exactly the configuration in these lines, and empties the
        /// comments, macros and annotations, which a project sets after its configuration.
        /// </summary>
        public void sendConfigurationToPlcEngine(string[] configLines)
        {
            // Every field is zeroed first, so a field that the lines leave unset ends as zero
            // rather than holding a value from the previous project.
            foreach (PlcRung rung in plcRungs)
            {
                clearRungConfiguration(rung);
                rung.RungComment = "";
            }
            foreach (PlcTimer timer in plcTimers)
            {
                timer.TimerTypeNumeric = 0;
                timer.TimerValue = 0;
            }
            foreach (PlcCounter counter in plcCounters)
            {
                counter.CounterTypeNumeric = 0;
                counter.CounterValue = 0;
            }
            foreach (PlcComparator comparator in plcComparators)
            {
                comparator.ComparatorSourceNumeric = 0;
                comparator.ComparatorValue = 0;
            }
            foreach (PlcAlarm alarm in plcAlarms)
            {
                alarm.DayOnNumeric = alarm.HourOn = alarm.MinuteOn = 0;
                alarm.DayOffNumeric = alarm.HourOff = alarm.MinuteOff = 0;
            }
            foreach (AnalogOutputValue analogOutput in plcAnalogOutputs)
            {
                analogOutput.InputMode = analogOutput.InputValue = analogOutput.InputSource = analogOutput.InputSlave = 0;
                analogOutput.Output = analogOutput.OutputSlave = 0;
            }
            foreach (PlcMacro macro in plcMacros)
                macro.MacroString = "";
            // Annotations of every object are emptied, the units' inputs, outputs and analog
            // channels included.
            foreach (PlcObject plcObject in plcObjects())
                foreach (Annotation annotation in plcObject.Annotations)
                    annotation.AnnotationString = "";

            // One 100-byte response buffer is shared by every command.
            byte[] responseBuffer = new byte[100];
            foreach (string configLine in configLines)
                PlcEngine.plcDllConfigCmdProcess(Encoding.ASCII.GetBytes(configLine + "\r"), responseBuffer, responseBuffer.Length);
        }

        public void loadPlcConfigFile()
        {
            string path = askFilePath(new OpenFileDialog(), configFileFilter);
            if (path != null)
                loadPlcConfigFile(path);
        }

        public void loadPlcConfigFile(string path)
        {
            // Unlike a project load, an import records one undo step first, so an undo returns to
            // the program from before the import.
            ActionManager.Instance.pushNewActionToUndoStack();
            ConfigurationManager.importTrexConfigFile(path);
            reloadPlcProgram();
        }

        public void loadPlcMacroFile()
        {
            string path = askFilePath(new OpenFileDialog(), macroFileFilter);
            if (path != null)
                loadPlcMacroFile(path);
        }

        public void loadPlcMacroFile(string path)
        {
            ActionManager.Instance.pushNewActionToUndoStack();
            ConfigurationManager.importTrexMacroFile(this, path);
            reloadPlcProgram();
        }

        public void exportPlcConfigFile()
        {
            string path = askFilePath(new SaveFileDialog(), configFileFilter);
            if (path != null)
                exportPlcConfigFile(path);
        }

        public void exportPlcConfigFile(string path)
        {
            ConfigurationManager.exportTrexConfigFile(path);
            // Stored as an absolute folder, so an export given a relative path still opens the
            // right folder later.
            lastExportFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        }

        public void exportPlcMacroFile()
        {
            string path = askFilePath(new SaveFileDialog(), macroFileFilter);
            if (path != null)
                exportPlcMacroFile(path);
        }

        public void exportPlcMacroFile(string path)
        {
            ConfigurationManager.exportTrexMacroFile(this, path);
            lastExportFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        }

        /// <summary>
        /// Opens the folder of the last export, or before any export the project's folder.
        /// </summary>
        public void openOutputFolder()
        {
            // The last export's folder comes first, then the project file's folder; when neither
            // gives a folder, nothing opens.
            string folder = lastExportFolder ?? Path.GetDirectoryName(CurrentFileName);
            if (string.IsNullOrEmpty(folder))
                return;
            // UseShellExecute lets the shell open the folder in its file browser instead of
            // running it as a program.
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = folder });
        }

        /// <summary>
        /// Asks for a file with an open or save dialog; null when the user cancels.
        /// </summary>
        private static string askFilePath(FileDialog dialog, string filter)
        {
            dialog.Filter = filter;
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void resetUndoHistory()
        {
            // Empties both stacks and raises notifications for undoStackCount and redoStackCount,
            // so anything bound to them refreshes.
            ActionManager.Instance.resetActionStacks();
            updateProperty("undoStackCount");
            updateProperty("redoStackCount");
        }

        //=== RUNG EDITING

        public void insertNewRung(object o, int rungType)
        {
            if (o is not PlcRung rung) return;
            // The snapshot must come before the engine changes, so that undo restores the program
            // as it was before the insert.
            ActionManager.Instance.pushNewActionToUndoStack();
            // The comments are shifted to match the rungs moving down from this slot, and the
            // opened slot takes rungType.
            PlcEngine.plcDllInsertRung((byte)rung.rungNum);
            rung.RungTypeNumeric = rungType;
            // Example with rungs 0 to 4 and an insert at 2: the comments of rungs 2 and 3 move to
            // 3 and 4, the comment of rung 4 is dropped, and rung 2's comment is emptied.
            shiftRungComments(rung.rungNum, true);
            reloadPlcProgram();
        }

        public void deleteRung(object o)
        {
            if (o is not PlcRung rung) return;
            ActionManager.Instance.pushNewActionToUndoStack();
            PlcEngine.plcDllDeleteRung((byte)rung.rungNum);
            // The comments below the deleted rung move up one, and the comment of the last rung is
            // emptied.
            shiftRungComments(rung.rungNum, false);
            reloadPlcProgram();
        }

        public void clearRung(object o)
        {
            if (o is not PlcRung rung) return;
            ActionManager.Instance.pushNewActionToUndoStack();
            // Empties the type, inputs and output but keeps the rung's comment.
            clearRungConfiguration(rung);
            reloadPlcProgram();
        }

        public void copyRung(object o)
        {
            // Only copies the rung inside the engine, so no undo step is recorded and no reload is
            // needed.
            if (o is PlcRung rung)
                PlcEngine.plcDllCopyRung((byte)rung.rungNum);
        }

        public void pasteRung(object o)
        {
            if (o is not PlcRung rung) return;
            ActionManager.Instance.pushNewActionToUndoStack();
            PlcEngine.plcDllPasteRung((byte)rung.rungNum);
            reloadPlcProgram();
        }

        public void switchRungType(object o, int rungType)
        {
            if (o is not PlcRung rung) return;
            ActionManager.Instance.pushNewActionToUndoStack();
            // Unlike the RungType setter, this always records a step, even when the type is
            // unchanged.
            rung.RungTypeNumeric = rungType;
            reloadPlcProgram();
        }

        /// <summary>
        /// Follows a type change made on the rung itself, which recorded its own undo step.
        /// </summary>
        public void plcRungTypeChanged(object o)
        {
            // Only reloads, because the rung already recorded the step.
            if (o is PlcRung)
                reloadPlcProgram();
        }

        public void insertRungComment(PlcRung rung)
        {
            // The RungComment setter records its own undo step.
            if (rung.RungComment == "")
                rung.RungComment = newRungComment;
        }

        public void deleteRungInput(PlcRungInput input)
        {
            // Only this slot is emptied; the other slots and the output of the rung keep their
            // values.
            ActionManager.Instance.pushNewActionToUndoStack();
            clearRungInput(input);
            reloadPlcProgram();
        }

        private static void clearRungConfiguration(PlcRung rung)
        {
            // Rung numbers and comments are left alone, and each caller decides what happens to
            // the comment.
            rung.RungTypeNumeric = (int)plcRungTypes.unused;
            foreach (PlcRungInput input in rung.inputs)
                clearRungInput(input);
            // The chained assignment writes 0 into the output kind, the output number and the
            // slave number.
            rung.output.OutputTypeNumeric = rung.output.Output = rung.output.OutputSlaveNumeric = 0;
        }

        private static void clearRungInput(PlcRungInput input)
        {
            input.InputTypeNumeric = input.Input = input.InputSlaveNumeric = 0;
        }

        /// <summary>
        /// Comments live only in the model, so they follow an inserted or deleted rung here. The
        /// edit has already recorded its undo step, so the moves record none.
        /// </summary>
        private void shiftRungComments(int rungNum, bool down)
        {
            // The comments are copied in the direction that reads each one before it is
            // overwritten: bottom up for an insert and top down for a delete.
            ActionManager.Instance.disableActionSaveStates = true;
            int last = plcRungs.Count - 1;
            if (down)
            {
                for (int i = last; i > rungNum; i--)
                    plcRungs[i].RungComment = plcRungs[i - 1].RungComment;
            }
            else
            {
                for (int i = rungNum; i < last; i++)
                    plcRungs[i].RungComment = plcRungs[i + 1].RungComment;
            }
            // An insert empties the opened rung's comment, and a delete empties the comment of the
            // last rung.
            plcRungs[down ? rungNum : last].RungComment = "";
            ActionManager.Instance.disableActionSaveStates = false;
        }

        //=== REFERENCES, USE COUNTS AND BRANCH FLAGS

        public void assignInputObjectReference(PlcRungInput input)
        {
            // Masking bit 0 folds an inverted kind into its plain kind. The plain input and output
            // kinds pick the unit named by the slave number, and a slave past the end gives null.
            IEnumerable<PlcObject> objects = (plcInputTypes)(input.InputTypeNumeric & ~1) switch
            {
                plcInputTypes.normal => simulatedUnits.ElementAtOrDefault(input.InputSlaveNumeric)?.DigitalInputs,
                plcInputTypes.timerEnable or plcInputTypes.timerTiming or plcInputTypes.timerDone => plcTimers,
                plcInputTypes.counterEnable or plcInputTypes.counterCounting or plcInputTypes.counterDone => plcCounters,
                plcInputTypes.output => simulatedUnits.ElementAtOrDefault(input.InputSlaveNumeric)?.DigitalOutputs,
                plcInputTypes.bit => plcWorkBits,
                plcInputTypes.holdBit => plcHoldBits,
                plcInputTypes.macroDone => plcMacros,
                plcInputTypes.alarmEnable => plcAlarms,
                plcInputTypes.grt => plcComparators,
                _ => null
            };
            // Input 0, an empty slot, gives index -1, and a number past the end also gives a null
            // target.
            PlcObject target = objects?.ElementAtOrDefault(input.Input - 1);
            // moveUse needs InputReference still to name the previous target; reloadPlcProgram
            // nulls it first, so counts that were just reset are not decremented.
            moveUse(input.InputReference, target);
            input.InputReference = target;
            // Every object has the same number of annotation slots, so slot 0 always exists on the
            // new target.
            input.AnnotationIndex = 0;
        }

        public void assignOutputObjectReference(PlcRungOutput output)
        {
            // Plain, set and reset variants of one kind refer to the same collection.
            IEnumerable<PlcObject> objects = (plcOutputTypes)output.OutputTypeNumeric switch
            {
                plcOutputTypes.normal or plcOutputTypes.normalSet or plcOutputTypes.normalReset
                    => simulatedUnits.ElementAtOrDefault(output.OutputSlaveNumeric)?.DigitalOutputs,
                plcOutputTypes.timer or plcOutputTypes.timerReset => plcTimers,
                plcOutputTypes.counter or plcOutputTypes.counterReset => plcCounters,
                plcOutputTypes.bit or plcOutputTypes.bitSet or plcOutputTypes.bitReset => plcWorkBits,
                plcOutputTypes.holdBit or plcOutputTypes.holdBitSet or plcOutputTypes.holdBitReset => plcHoldBits,
                plcOutputTypes.macro or plcOutputTypes.macroReset => plcMacros,
                plcOutputTypes.alarmReset => plcAlarms,
                plcOutputTypes.analogOut => plcAnalogOutputs,
                _ => null
            };
            PlcObject target = objects?.ElementAtOrDefault(output.Output - 1);
            moveUse(output.OutputReference, target);
            output.OutputReference = target;
            output.AnnotationIndex = 0;
        }

        /// <summary>
        /// When both arguments are the same object the count is unchanged, and a null argument is
        /// skipped.
        /// </summary>
        private static void moveUse(PlcObject from, PlcObject to)
        {
            if (from != null)
                from.UseCount--;
            if (to != null)
                to.UseCount++;
        }

        /// <summary>
        /// Re-reads every rung and object from the engine after a load, an import, an undo or an
        /// edit, and counts every use again from zero.
        /// </summary>
        public void reloadPlcProgram()
        {
            // Every count is reset before any rung is linked, so the counts come only from this
            // pass. The refresh also drops pending edits.
            foreach (PlcObject plcObject in plcObjects())
            {
                plcObject.resetUsageCount();
                plcObject.updateConfigurationData();
            }

            foreach (PlcRung rung in plcRungs)
            {
                rung.updateConfigurationData();
                foreach (PlcRungInput input in rung.inputs)
                {
                    // Nulling the reference first makes moveUse only increment the new target.
                    input.InputReference = null;
                    assignInputObjectReference(input);
                }
                rung.output.OutputReference = null;
                assignOutputObjectReference(rung.output);
            }

            // The branch flags, the live values and the IOResources binding are refreshed last,
            // after the rung types and references are current.
            updatePlcBranchFlags();
            updateRuntimeData();
            updateProperty("IOResources");
        }

        /// <summary>
        /// Inputs in a rung in use join left and right; an output joins up to the rung above when
        /// its rung is a branch, and down when a branch rung lies below it.
        /// </summary>
        public void updatePlcBranchFlags()
        {
            // Example: rung 0 is main, rung 1 is a branch and rung 2 is unused. The output of rung
            // 0 joins left, right and down. The output of rung 1 joins left and up. Rung 2 joins
            // nothing, because a rung not in use never reaches down.
            for (int r = 0; r < plcRungs.Count; r++)
            {
                PlcRung rung = plcRungs[r];
                int rungType = rung.RungTypeNumeric;
                bool inUse = rungType != (int)plcRungTypes.unused;
                bool branchBelow = inUse && r + 1 < plcRungs.Count
                                   && plcRungs[r + 1].RungTypeNumeric == (int)plcRungTypes.branch;

                foreach (PlcRungInput input in rung.inputs)
                    setBranchData(input.InputRungBitmap, inUse, inUse, false, false);
                setBranchData(rung.output.OutputRungBitmap, inUse, rungType == (int)plcRungTypes.main,
                              rungType == (int)plcRungTypes.branch, branchBelow);
            }
        }

        private static void setBranchData(RungBranchData branchData, bool left, bool right, bool up, bool down)
        {
            branchData.Left = left;
            branchData.Right = right;
            branchData.Up = up;
            branchData.Down = down;
            // updateAll runs once, after all four flags are set.
            branchData.updateAll();
        }

        //=== EXECUTION

        /// <summary>
        /// Scans the program until it is stopped or paused. The loop awaits between scans, so it
        /// never blocks the UI thread, and in the program it resumes on that thread.
        /// </summary>
        public async void plcRun()
        {
            // A new number ends any older loop, because that loop finds a number other than its
            // own after its delay; so calling plcRun twice leaves only one loop running.
            int loopNumber = ++scanLoopNumber;
            RunStatus = runStatusRunning;
            while (loopNumber == scanLoopNumber)
            {
                Stopwatch scanTime = Stopwatch.StartNew();
                runScanFrom(0);
                // The stopwatch times only the scan, so the next scan starts after this scan's
                // time plus scanPeriod.
                CurrentExecutionTime = (int)scanTime.ElapsedMilliseconds;
                await Task.Delay(scanPeriod);
            }
        }

        public void plcStop()
        {
            endScans(runStatusStopped);
            // Stop also clears the engine's live data and resets every unit; pause and debug keep
            // both.
            PlcEngine.plcDllClearRuntimeData();
            foreach (SimulatedUnit unit in simulatedUnits)
                unit.resetUnit();
            updateRuntimeData();
        }

        public void plcPause()
        {
            endScans(runStatusPaused);
        }

        public void plcDebug()
        {
            endScans(runStatusDebugging);
            // Debugging begins at the first rung in use, or at rung 0 when none is in use.
            CurrentlyExecutedRung = Math.Max(nextRungInUse(0), 0);
        }

        /// <summary>
        /// Executes the current rung and moves to the next rung in use; wrapping to the top ends
        /// the scan, which is when the timers tick.
        /// </summary>
        public void plcStep()
        {
            // Example with only rungs 0 and 3 in use: a step at 0 moves to 3. A step at 3 finds no
            // rung after it, so the timers are processed and stepping returns to 0.
            executeRung(plcRungs[CurrentlyExecutedRung]);
            int nextRung = nextRungInUse(CurrentlyExecutedRung + 1);
            if (nextRung < 0)
            {
                PlcEngine.plcDllProcessTimers();
                nextRung = Math.Max(nextRungInUse(0), 0);
            }
            updateRuntimeData();
            CurrentlyExecutedRung = nextRung;
        }

        /// <summary>
        /// Runs the rest of the scan from the current rung, then debugging goes on from the top.
        /// </summary>
        public void plcRunCycle(object o)
        {
            // The scan runs from the current rung to the end, including rungs not in use.
            runScanFrom(CurrentlyExecutedRung);
            CurrentlyExecutedRung = Math.Max(nextRungInUse(0), 0);
        }

        public void executeRung(PlcRung rung)
        {
            PlcEngine.plcDllProcessRung(rung.rungNum);
        }

        public void getRungEnergizedState(PlcRung rung)
        {
            // Refreshes the live values of this one rung only.
            rung.updateRuntimeData();
        }

        private void runScanFrom(int firstRung)
        {
            // Every index is processed, unused rungs included; the timers are processed once,
            // after the last rung.
            for (int r = firstRung; r < plcRungs.Count; r++)
                PlcEngine.plcDllProcessRung(r);
            PlcEngine.plcDllProcessTimers();
            updateRuntimeData();
        }

        private void endScans(int runStatus)
        {
            // Changing the number is enough to end a running loop after its current delay.
            scanLoopNumber++;
            RunStatus = runStatus;
        }

        private int nextRungInUse(int firstRung)
        {
            // A first rung past the end, or no rung in use from it on, gives -1.
            for (int r = firstRung; r < plcRungs.Count; r++)
            {
                if (plcRungs[r].RungTypeNumeric != (int)plcRungTypes.unused)
                    return r;
            }
            return -1;
        }

        private void updateRuntimeData()
        {
            // Rungs refresh their slots; the objects refresh their own live values.
            foreach (PlcRung rung in plcRungs)
                rung.updateRuntimeData();
            foreach (PlcObject plcObject in plcObjects())
                plcObject.updateRuntimeData();
        }

        //=== EXIT

        /// <summary>
        /// Asks whether to save pending changes; false keeps the program open.
        /// </summary>
        public bool confirmExitApplication()
        {
            if (PendingChanges)
            {
                switch (MessageBox.Show("Save changes to the project?", "Exit", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        // Saving a project that has no file name opens Save As.
                        plcSaveProject();
                        // A cancelled Save As leaves the changes unsaved.
                        if (PendingChanges)
                            return false;
                        break;
                    case MessageBoxResult.Cancel:
                        // No falls through, so the program exits without saving.
                        return false;
                }
            }
            // Keeps the status as it is but ends any scan loop.
            endScans(RunStatus);
            return true;
        }

        public void exitApplication()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
