/*
 * Builds a small project and checks that it survives saving, loading, starting with a path,
 * starting a new project, and exporting and importing configuration and macro files, including
 * undo and redo around these steps. buildProject and assertProjectBuilt act as a pair: the first
 * programs rung 2 and its macro, annotation and comment, and the second checks every one of those
 * values plus the macro's use count. Failed loads must leave the previously loaded project and
 * file name untouched.
 */
using PLCSim.Model;
using Xunit;
using static PLCSim.Utils.PlcConstants;

namespace PLCSim.Tests;

public class ProjectFileTests : ModelTestBase
{
    /// <summary>
    /// Rung 2 reads digital input 4 and runs macro 5; the macro has code and the input an
    /// annotation; rung 2 has a comment.
    /// </summary>
    private void buildProject()
    {
        setInput(2, 0, "Digital Input", 4);
        setOutput(2, "Macro", 5);
        model.plcMacros[4].MacroString = "MOV R1, 10";
        model.plcRungs[2].inputs[0].Annotation.AnnotationString = "start button";
        model.plcRungs[2].RungComment = "starts the pump";
    }

    /// <summary>
    /// Checks the state buildProject leaves; the annotation is read both from the local unit's
    /// digital input 4 and through the rung input, so it must be stored on the object the input
    /// names.
    /// </summary>
    private void assertProjectBuilt()
    {
        PlcRung rung = model.plcRungs[2];
        Assert.Equal((int)plcRungTypes.main, rung.RungTypeNumeric);
        Assert.Equal(4, rung.inputs[0].Input);
        Assert.Equal((int)plcOutputTypes.macro, rung.output.OutputTypeNumeric);
        Assert.Equal(5, rung.output.Output);
        Assert.Equal("MOV R1, 10", model.plcMacros[4].MacroString);
        Assert.Equal("start button", model.simulatedUnits[0].DigitalInputs[3].Annotations[0].AnnotationString);
        Assert.Equal("start button", rung.inputs[0].Annotation.AnnotationString);
        Assert.Equal("starts the pump", rung.RungComment);
        // Macro 5 is named by one rung output, so its use count is 1.
        Assert.Equal(1, model.plcMacros[4].UseCount);
    }

    [Fact]
    public void TheStartCreatesEveryObjectAndPassesTheVersionCheck()
    {
        Assert.Same(model, ActionManager.Instance.ModelRef);
        // Each collection is created at the sizes set in PlcConstants.
        Assert.Equal(plcRungs, model.plcRungs.Count);
        Assert.Equal(plcTimers, model.plcTimers.Count);
        Assert.Equal(plcCounters, model.plcCounters.Count);
        Assert.Equal(macros, model.plcMacros.Count);
        Assert.Equal(bits, model.plcWorkBits.Count);
        Assert.Equal(holdBits, model.plcHoldBits.Count);
        Assert.Equal(plcComparators, model.plcComparators.Count);
        Assert.Equal(plcAlarms, model.plcAlarms.Count);
        Assert.Equal(analogOutputs, model.plcAnalogOutputs.Count);
        // Index 0 of simulatedUnits is the local unit, whose input and output lists are the same
        // instances as plcDigitalInputs and plcDigitalOutputs, followed by one entry per remote
        // unit.
        Assert.Equal(maxSlaves + 1, model.simulatedUnits.Count);
        Assert.Same(model.simulatedUnits[0].DigitalInputs, model.plcDigitalInputs);
        Assert.Same(model.simulatedUnits[0].DigitalOutputs, model.plcDigitalOutputs);
        // Each rung's number equals its list index.
        Assert.Equal(5, model.plcRungs[5].rungNum);
        Assert.True(model.checkPlcVersion());
        Assert.Null(model.errorMessageString);
    }

    [Fact]
    public void AProjectGivenAtTheStartIsOpened()
    {
        buildProject();
        string path = Path.Combine(folder, "start.plcproj");
        model.plcSaveProject(path);

        // A path passed to the constructor opens that project, leaving it as the current file with
        // no pending changes.
        PlcModel started = new(path);

        Assert.Equal(path, started.CurrentFileName);
        Assert.False(started.PendingChanges);
        Assert.Equal(4, started.plcRungs[2].inputs[0].Input);
        Assert.Equal("starts the pump", started.plcRungs[2].RungComment);
    }

    [Fact]
    public void ANewProjectEmptiesEverything()
    {
        buildProject();
        model.plcSaveProject(Path.Combine(folder, "old.plcproj"));
        // An unsaved edit does not stop newPlcProject from clearing everything.
        model.plcRungs[0].RungComment = "unsaved";

        model.newPlcProject();

        Assert.Equal((int)plcRungTypes.unused, model.plcRungs[2].RungTypeNumeric);
        Assert.Equal(0, model.plcRungs[2].inputs[0].Input);
        Assert.Equal("", model.plcRungs[2].RungComment);
        Assert.Equal("", model.plcMacros[4].MacroString);
        // Annotations on the units are emptied too, not only those reached through rungs.
        Assert.Equal("", model.simulatedUnits[0].DigitalInputs[3].Annotations[0].AnnotationString);
        Assert.Equal(0, model.plcMacros[4].UseCount);
        // Starting a new project also empties the undo history and the file name.
        Assert.Equal(0, ActionManager.Instance.undoStack.Count);
        Assert.Equal("", model.CurrentFileName);
        Assert.False(model.PendingChanges);
    }

    [Fact]
    public void ASavedProjectLoadsBack()
    {
        buildProject();
        model.plcTimers[6].PendingTimerValue = 25;
        // Timer 7 (index 6) gets a preset of 25 that setOutput commits with the output.
        setOutput(9, "Timer", 7, settings: model.plcTimers[6]);
        // The input is on Remote 2, so its annotation must come back on simulatedUnits[2] and not
        // on unit 1.
        setInput(9, 0, "Digital Input", 6, "Remote 2").Annotation.AnnotationString = "remote valve";
        Assert.True(model.PendingChanges);
        string path = Path.Combine(folder, "pump.plcproj");

        model.plcSaveProject(path);
        // Saving clears the pending-changes flag.
        Assert.False(model.PendingChanges);
        model.newPlcProject();
        model.loadPlcProjectFile(path);

        assertProjectBuilt();
        Assert.Equal(25, model.plcTimers[6].TimerValue);
        // Loading fills both the committed and the pending timer value, so an edit dialog opens
        // with the loaded preset.
        Assert.Equal(25, model.plcTimers[6].PendingTimerValue);
        Assert.Equal("remote valve", model.simulatedUnits[2].DigitalInputs[5].Annotations[0].AnnotationString);
        Assert.Equal("", model.simulatedUnits[1].DigitalInputs[5].Annotations[0].AnnotationString);
        Assert.Equal(path, model.CurrentFileName);
        Assert.False(model.PendingChanges);
        // A load is not an undoable step; the history stays empty.
        Assert.Equal(0, ActionManager.Instance.undoStack.Count);
    }

    [Fact]
    public void AProjectFileThatFailsToLoadIsReportedAndChangesNothing()
    {
        buildProject();
        string saved = Path.Combine(folder, "pump.plcproj");
        model.plcSaveProject(saved);
        string path = Path.Combine(folder, "broken.plcproj");

        // The first text is cut off mid-element, and the second parses but holds a timer entry
        // with index 99; both must be rejected.
        foreach (string text in new[] { "<PLCProj><PLCConfig>R0=1",
                                        "<PLCProj><PLCConfig /><Timers><Timer Index=\"99\" /></Timers></PLCProj>" })
        {
            File.WriteAllText(path, text);
            // The message is reset so the NotNull check reflects only this load.
            model.errorMessageString = null;

            model.loadPlcProjectFile(path);

            // The project saved earlier is still fully in place and still the current file, so a
            // failed load changes nothing.
            assertProjectBuilt();
            Assert.NotNull(model.errorMessageString);
            Assert.Equal(saved, model.CurrentFileName);
        }
    }

    [Fact]
    public void AnImportedConfigurationReplacesTheOneInTheEngineAsOneUndoStep()
    {
        setInput(0, 0, "Comparator", 3, "Remote 1");
        setOutput(0, "Analog Output", 2);
        model.plcComparators[2].PendingComparatorValue = 700;
        model.plcComparators[2].pushPendingChanges();
        // The out subfolder does not exist yet, so the export has to create it.
        string path = Path.Combine(folder, "out", "plant.cnfg");

        model.exportPlcConfigFile(path);
        model.newPlcProject();
        model.plcRungs[20].RungTypeNumeric = (int)plcRungTypes.main;
        // Rung 20 is changed directly, without an undo step, to show that importing replaces the
        // whole configuration instead of merging.
        model.plcRungs[20].output.Output = 8;
        model.loadPlcConfigFile(path);

        Assert.Equal((int)plcRungTypes.unused, model.plcRungs[20].RungTypeNumeric);
        Assert.Equal(0, model.plcRungs[20].output.Output);
        // The Comparator input kind is stored as the grt input type, on unit 1.
        Assert.Equal((int)plcInputTypes.grt, model.plcRungs[0].inputs[0].InputTypeNumeric);
        Assert.Equal(1, model.plcRungs[0].inputs[0].InputSlaveNumeric);
        Assert.Equal(700, model.plcComparators[2].ComparatorValue);
        Assert.Equal(700, model.plcComparators[2].PendingComparatorValue);
        Assert.Equal(1, model.plcComparators[2].UseCount);
        // Use counts are rebuilt from the imported rungs: comparator 3 and analog output 2 (index
        // 1) are each used once.
        Assert.Equal(1, model.plcAnalogOutputs[1].UseCount);
        // The import is recorded as exactly one undo step, and undoing it returns rung 0 and
        // comparator 3 to their state after newPlcProject.
        Assert.Equal(1, ActionManager.Instance.undoStack.Count);

        ActionManager.Instance.undoAction();
        Assert.Equal((int)plcRungTypes.unused, model.plcRungs[0].RungTypeNumeric);
        Assert.Equal(0, model.plcComparators[2].ComparatorValue);
    }

    [Fact]
    public void ExportedMacrosImportBack()
    {
        buildProject();
        model.plcMacros[0].MacroString = "NOP";
        string path = Path.Combine(folder, "plant.asm");

        model.exportPlcMacroFile(path);
        model.newPlcProject();
        model.loadPlcMacroFile(path);

        Assert.Equal("MOV R1, 10", model.plcMacros[4].MacroString);
        Assert.Equal("NOP", model.plcMacros[0].MacroString);
        // Macros absent from the exported file, like macro 2, stay empty after import; the import
        // adds one undo step.
        Assert.Equal("", model.plcMacros[1].MacroString);
        Assert.Equal(1, ActionManager.Instance.undoStack.Count);
    }

    [Fact]
    public void UndoAndRedoRestoreRungsCommentsMacrosAndAnnotations()
    {
        buildProject();
        // Starting from an empty history makes each later undo and redo reach a known step.
        ActionManager.Instance.resetActionStacks();

        setInput(2, 0, "Hold Bit", 2);
        // The macro edit records no step of its own; the first undo below leaves it changed, and
        // it is undone together with the input edit.
        model.plcMacros[4].MacroString = "changed";
        model.plcRungs[2].RungComment = "changed";

        ActionManager.Instance.undoAction();
        Assert.Equal("starts the pump", model.plcRungs[2].RungComment);
        Assert.Equal("changed", model.plcMacros[4].MacroString);
        // The first undo reverts only the comment, so the hold bit is still in use.
        Assert.Equal(1, model.plcHoldBits[1].UseCount);

        ActionManager.Instance.undoAction();
        assertProjectBuilt();
        Assert.Equal(0, model.plcHoldBits[1].UseCount);

        ActionManager.Instance.redoAction();
        Assert.Equal((int)plcInputTypes.holdBit, model.plcRungs[2].inputs[0].InputTypeNumeric);
        Assert.Equal(0, model.simulatedUnits[0].DigitalInputs[3].UseCount);
        // After redo the rung input names hold bit 2 again, so digital input 4 is no longer used
        // and the annotation read through it is empty.
        Assert.Equal("", model.simulatedUnits[0].DigitalInputs[3].Annotations[0].AnnotationString);
        Assert.Equal("changed", model.plcMacros[4].MacroString);

        ActionManager.Instance.redoAction();
        Assert.Equal("changed", model.plcRungs[2].RungComment);
        Assert.Equal(0, ActionManager.Instance.redoStack.Count);
    }
}
