using PLCSim.Utils;
using PLCSim.ViewModels;

namespace PLCSim.Model
{
    /// <summary>
    /// One rung of the program: its type, three inputs and output live in the engine under rungNum,
    /// the comment only here.
    /// </summary>
    public class PlcRung : PlcObject
    {
        private string _RungComment = "";

        public int rungNum { get; set; }
        public PlcRungInput[] inputs { get; set; }
        public PlcRungOutput output { get; set; }

        /// <summary>
        /// Rungs are shown numbered from 1.
        /// </summary>
        public int DisplayNumber => rungNum + 1;

        public int RungTypeNumeric
        {
            get => PlcEngine.plcDllGetRungType(rungNum);
            set
            {
                PlcEngine.plcDllSetRungType(rungNum, (byte)value);
                updateProperty("RungTypeNumeric");
                updateProperty("RungType");
            }
        }

        /// <summary>
        /// The type by name, as the rung's type picker edits it; a real change records an undo
        /// step before the type changes.
        /// </summary>
        public string RungType
        {
            get => RungTypeStringTranslator.TranslateIntToString(RungTypeNumeric);
            set
            {
                if (RungType != value)
                {
                    ActionManager.Instance.pushNewActionToUndoStack();
                    RungTypeNumeric = RungTypeStringTranslator.TranslateStringToInt(value);
                }
            }
        }

        public string RungComment
        {
            get => _RungComment;
            set
            {
                if (_RungComment != value)
                {
                    // Pushed before the assignment, so the snapshot holds the comment from before
                    // the edit.
                    ActionManager.Instance.pushNewActionToUndoStack();
                    _RungComment = value;
                    updateProperty("RungComment");
                }
            }
        }

        public override void updateConfigurationData()
        {
            updateProperty("RungTypeNumeric");
            updateProperty("RungType");
            foreach (PlcRungInput input in inputs)
                input.updateConfigurationData();
            output.updateConfigurationData();
        }

        public override void updateRuntimeData()
        {
            foreach (PlcRungInput input in inputs)
                input.updateRuntimeData();
            output.updateRuntimeData();
        }

        public PlcRung(int rungNum)
        {
            this.rungNum = rungNum;
            inputs = new PlcRungInput[PlcConstants.plcInputsPerRung];
            for (int i = 0; i < inputs.Length; i++)
                inputs[i] = new PlcRungInput(this, i);
            output = new PlcRungOutput(this);
        }
    }
}
