using PLCSim.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PLCSim.Tests;

/// <summary>
/// Each test starts from a new model, whose start resets the core, and a folder of its own for
/// files. Rungs are programmed the way the edit dialogs do it.
/// </summary>
public abstract class ModelTestBase : IDisposable
{
    protected readonly PlcModel model = new("");
    protected readonly string folder = Directory.CreateTempSubdirectory("plcsim-tests-").FullName;

    public void Dispose()
    {
        model.plcStop();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// As InputEditViewModel.saveChanges: an unused rung becomes main, one undo step, then the
    /// pending fields are committed and the reference assigned.
    /// </summary>
    protected PlcRungInput setInput(int rungNum, int inputIndex, string type, int number, string unit = "Local", bool inverted = false)
    {
        PlcRungInput input = model.plcRungs[rungNum].inputs[inputIndex];
        if (input.parentRung.RungTypeNumeric == 0) input.parentRung.RungTypeNumeric = 1;
        ActionManager.Instance.pushNewActionToUndoStack();
        input.PendingInputType = type;
        input.PendingInput = number.ToString();
        input.PendingInputSlave = unit;
        input.PendingInputInv = inverted;
        input.pushPendingChanges();
        model.updatePlcBranchFlags();
        model.assignInputObjectReference(input);
        return input;
    }

    /// <summary>
    /// As OutputEditViewModel.saveChanges: one undo step, the rung becomes main, then the output
    /// and the object it refers to are committed.
    /// </summary>
    protected PlcRungOutput setOutput(int rungNum, string type, int number, string unit = "Local", PlcObject settings = null)
    {
        PlcRungOutput output = model.plcRungs[rungNum].output;
        ActionManager.Instance.pushNewActionToUndoStack();
        output.parentRung.RungTypeNumeric = 1;
        output.PendingOutputType = type;
        output.PendingOutput = number.ToString();
        output.PendingOutputSlave = unit;
        output.pushPendingChanges();
        settings?.pushPendingChanges();
        model.assignOutputObjectReference(output);
        return output;
    }

    /// <summary>
    /// One whole scan, through the debugger's run-cycle command.
    /// </summary>
    protected void scan(int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            model.plcDebug();
            model.plcRunCycle("<N/A>");
        }
    }
}
