/*
 * Checks rung editing on the model: committing and discarding input and output edits, inserting,
 * deleting, clearing, copying and pasting rungs, changing rung type and comments, and how each
 * change shows in undo steps, use counts and branch flags. Values are set through the pending
 * fields and committed with pushPendingChanges, or through setInput and setOutput from
 * ModelTestBase. Object numbers are one-based and the model's lists zero-based, so work bit 6 is
 * plcWorkBits[5].
 */
using System.Xml.Linq;
using PLCSim.Model;
using PLCSim.Utils;
using Xunit;
using static PLCSim.Utils.PlcConstants;

namespace PLCSim.Tests;

public class RungEditingTests : ModelTestBase
{
    [Fact]
    public void SavingAnInputStoresItsKindNumberAndUnitAndDiscardRestoresThem()
    {
        PlcRungInput input = model.plcRungs[4].inputs[1];
        input.PendingInputType = "Work Bit";
        // Choosing Work Bit fills the selectable numbers with one entry per work bit.
        Assert.Equal(bits, input.availableInputNums.Count);
        input.PendingInput = "5";
        input.PendingInputSlave = "Remote 2";
        input.PendingInputInv = true;
        input.pushPendingChanges();

        // An inverted work bit is stored as the bitInv type, and Remote 2 as unit 2.
        Assert.Equal((int)plcInputTypes.bitInv, input.InputTypeNumeric);
        Assert.Equal(5, input.Input);
        Assert.Equal(2, input.InputSlaveNumeric);

        input.PendingInputType = "Timer Done";
        input.PendingInput = "7";
        input.PendingInputSlave = "Local";
        input.PendingInputInv = false;
        // Discarding copies the committed values back into the pending fields, undoing all four
        // edits at once.
        input.discardPendingChanges();

        Assert.Equal("Work Bit", input.PendingInputType);
        Assert.Equal("5", input.PendingInput);
        Assert.Equal("Remote 2", input.PendingInputSlave);
        Assert.True(input.PendingInputInv);
        Assert.Equal((int)plcInputTypes.bitInv, input.InputTypeNumeric);
    }

    [Fact]
    public void SavingAnOutputStoresItsKindNumberAndUnitAndDiscardRestoresThem()
    {
        PlcRungOutput output = model.plcRungs[7].output;
        output.PendingOutputType = "Set Output";
        output.PendingOutput = "3";
        output.PendingOutputSlave = "Remote 4";
        output.pushPendingChanges();

        Assert.Equal((int)plcOutputTypes.normalSet, output.OutputTypeNumeric);
        Assert.Equal(3, output.Output);
        Assert.Equal(4, output.OutputSlaveNumeric);

        output.PendingOutputType = "Counter";
        // Changing the pending output kind to Counter resets the pending number to 1.
        Assert.Equal("1", output.PendingOutput);
        output.PendingOutput = "9";
        output.discardPendingChanges();

        Assert.Equal("Set Output", output.PendingOutputType);
        Assert.Equal("3", output.PendingOutput);
        Assert.Equal("Remote 4", output.PendingOutputSlave);
    }

    [Fact]
    public void InsertAndDeleteMoveTheRungsBelowWithTheirComments()
    {
        setInput(1, 0, "Digital Input", 2);
        model.plcRungs[1].RungComment = "second";

        // Inserting at rung 1 pushes the old rung 1 and its comment down to rung 2 and leaves an
        // empty branch rung with no comment in its place.
        model.insertNewRung(model.plcRungs[1], (int)plcRungTypes.branch);

        Assert.Equal((int)plcRungTypes.branch, model.plcRungs[1].RungTypeNumeric);
        Assert.Equal(0, model.plcRungs[1].inputs[0].Input);
        Assert.Equal("", model.plcRungs[1].RungComment);
        Assert.Equal(2, model.plcRungs[2].inputs[0].Input);
        Assert.Equal("second", model.plcRungs[2].RungComment);

        // Deleting rung 0 pulls every rung below up by one, and the last rung is left with an
        // empty comment.
        model.deleteRung(model.plcRungs[0]);

        Assert.Equal((int)plcRungTypes.branch, model.plcRungs[0].RungTypeNumeric);
        Assert.Equal(2, model.plcRungs[1].inputs[0].Input);
        Assert.Equal("second", model.plcRungs[1].RungComment);
        Assert.Equal("", model.plcRungs[plcRungs - 1].RungComment);
    }

    [Fact]
    public void ClearEmptiesTheRungAndKeepsItsComment()
    {
        setInput(3, 2, "Hold Bit", 4);
        setOutput(3, "Work Bit", 6);
        model.plcRungs[3].RungComment = "kept";

        // Clearing returns the rung to unused and releases hold bit 4 (index 3) and work bit 6
        // (index 5) but keeps the comment.
        model.clearRung(model.plcRungs[3]);

        PlcRung rung = model.plcRungs[3];
        Assert.Equal((int)plcRungTypes.unused, rung.RungTypeNumeric);
        Assert.Equal(0, rung.inputs[2].Input);
        Assert.Equal(0, rung.output.Output);
        Assert.Equal("kept", rung.RungComment);
        Assert.Equal(0, model.plcHoldBits[3].UseCount);
        Assert.Equal(0, model.plcWorkBits[5].UseCount);
    }

    [Fact]
    public void PasteOverwritesTheRungWithTheCopiedOne()
    {
        setInput(0, 1, "Counter Done", 2, inverted: true);
        setOutput(0, "Digital Output", 5, "Remote 1");
        setInput(6, 0, "Digital Input", 9);

        model.copyRung(model.plcRungs[0]);
        // The paste replaces all of rung 6: its input 0 becomes the empty one from rung 0, so
        // digital input 9 loses its use, while counter 2 is now named by both rungs and counts 2.
        model.pasteRung(model.plcRungs[6]);

        PlcRung pasted = model.plcRungs[6];
        Assert.Equal((int)plcRungTypes.main, pasted.RungTypeNumeric);
        Assert.Equal(0, pasted.inputs[0].Input);
        Assert.Equal((int)plcInputTypes.counterDoneInv, pasted.inputs[1].InputTypeNumeric);
        Assert.Equal(2, pasted.inputs[1].Input);
        Assert.Equal(5, pasted.output.Output);
        Assert.Equal(1, pasted.output.OutputSlaveNumeric);
        Assert.Equal(2, model.plcCounters[1].UseCount);
        Assert.Equal(0, model.simulatedUnits[0].DigitalInputs[8].UseCount);
    }

    [Fact]
    public void SwitchTypeCommentAndDeleteInputEachRecordAnUndoStep()
    {
        PlcRungInput input = setInput(2, 0, "Alarm Enable", 3);

        model.switchRungType(model.plcRungs[2], (int)plcRungTypes.branch);
        Assert.Equal((int)plcRungTypes.branch, model.plcRungs[2].RungTypeNumeric);
        // setInput recorded the first step and the type change the second.
        Assert.Equal(2, ActionManager.Instance.undoStack.Count);

        model.insertRungComment(model.plcRungs[2]);
        // Inserting a comment gives the rung non-empty text and its own undo step.
        Assert.NotEqual("", model.plcRungs[2].RungComment);
        Assert.Equal(3, ActionManager.Instance.undoStack.Count);

        model.deleteRungInput(input);
        Assert.Equal(0, input.Input);
        Assert.Equal(0, input.InputTypeNumeric);
        Assert.Equal(0, model.plcAlarms[2].UseCount);

        // Undoing the input deletion restores alarm 3 and its use count, while the comment step
        // before it stays applied.
        ActionManager.Instance.undoAction();
        Assert.Equal(3, input.Input);
        Assert.Equal(1, model.plcAlarms[2].UseCount);
        Assert.NotEqual("", model.plcRungs[2].RungComment);
    }

    [Fact]
    public void RungCommandsWithoutARungDoNothing()
    {
        setInput(0, 0, "Digital Input", 1);
        model.copyRung(model.plcRungs[0]);
        int undoSteps = ActionManager.Instance.undoStack.Count;

        // The string given in place of a rung makes each command a no-op: no rung changes and no
        // undo step is recorded.
        model.insertNewRung("<N/A>", (int)plcRungTypes.main);
        model.deleteRung("<N/A>");
        model.clearRung("<N/A>");
        model.pasteRung("<N/A>");
        model.switchRungType("<N/A>", (int)plcRungTypes.branch);

        Assert.Equal((int)plcRungTypes.main, model.plcRungs[0].RungTypeNumeric);
        Assert.Equal(1, model.plcRungs[0].inputs[0].Input);
        Assert.Equal((int)plcRungTypes.unused, model.plcRungs[1].RungTypeNumeric);
        Assert.Equal(undoSteps, ActionManager.Instance.undoStack.Count);
    }

    [Fact]
    public void UseCountsFollowAnInputAndTheProjectListsOnlyObjectsInUse()
    {
        setInput(0, 0, "Work Bit", 3);
        setInput(1, 0, "Work Bit", 3);
        // Naming work bit 3 from two rungs counts 2 uses; pointing rung 1 at work bit 7 moves one
        // use across.
        Assert.Equal(2, model.plcWorkBits[2].UseCount);

        setInput(1, 0, "Work Bit", 7);
        Assert.Equal(1, model.plcWorkBits[2].UseCount);
        Assert.Equal(1, model.plcWorkBits[6].UseCount);

        setInput(0, 0, "Timer Done", 1);
        Assert.Equal(0, model.plcWorkBits[2].UseCount);
        Assert.Equal(1, model.plcTimers[0].UseCount);

        // The project string lists only objects with a use, by zero-based index: work bit 7 as 6
        // and timer 1 as 0, with no counters.
        XElement project = XElement.Parse(ConfigurationManager.getProjectConfigurationString(model));
        Assert.Equal(["6"], project.Element("WorkBits")!.Elements().Select(e => e.Attribute("Index")!.Value));
        Assert.Equal(["0"], project.Element("Timers")!.Elements().Select(e => e.Attribute("Index")!.Value));
        Assert.Empty(project.Element("Counters")!.Elements());
    }

    [Fact]
    public void ABranchRungIsJoinedToTheMainRungAboveIt()
    {
        setInput(0, 0, "Digital Input", 1);
        setOutput(0, "Digital Output", 1);
        setInput(1, 0, "Digital Input", 2);
        model.switchRungType(model.plcRungs[1], (int)plcRungTypes.branch);

        RungBranchData main = model.plcRungs[0].output.OutputRungBitmap;
        RungBranchData branch = model.plcRungs[1].output.OutputRungBitmap;
        // The main rung's output links down to the branch and right, but not up.
        Assert.True(main.Down);
        Assert.False(main.Up);
        Assert.True(main.Right);
        // The branch output joins upward from the left and goes no further.
        Assert.True(branch.Up);
        Assert.True(branch.Left);
        Assert.False(branch.Right);
        Assert.False(branch.Down);
        // The branch's third input passes right toward the join, while unused rung 2 below gets no
        // link from it.
        Assert.True(model.plcRungs[1].inputs[2].InputRungBitmap.Right);
        Assert.False(model.plcRungs[2].inputs[0].InputRungBitmap.Left);
    }

    [Fact]
    public void TheOutputsAnnotationBoxIsToldOfTheObjectTheOutputNames()
    {
        PlcRungOutput output = model.plcRungs[3].output;
        List<string> announced = new();
        // Records every property name the output reports so the annotation notification can be
        // checked.
        output.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

        setOutput(3, "Work Bit", 6);
        output.Annotation.AnnotationString = "pump on";

        Assert.Contains("Annotation", announced);
        // The text typed into the output's annotation is stored on work bit 6 (index 5), at the
        // output's AnnotationIndex.
        Assert.Equal("pump on", model.plcWorkBits[5].Annotations[output.AnnotationIndex].AnnotationString);
    }
}
