/*
 * Pairs a locally stored macro number and text, which notify only on change, with a done flag read
 * from PlcEngine's input state and refreshed by updateRuntimeData.
 */
using PLCSim.Utils;

namespace PLCSim.Model;

public class PlcMacro : PlcObject
{
    private int _MacroNum;
    private string _MacroString;

    public int MacroNum
    {
        get => _MacroNum;
        set
        {
            if (_MacroNum != value)
            {
                _MacroNum = value;
                updateProperty(nameof(MacroNum));
            }
        }
    }

    public string MacroString
    {
        get => _MacroString;
        set
        {
            // No engine write happens here; the text lives only in this object.
            if (_MacroString != value)
            {
                _MacroString = value;
                updateProperty(nameof(MacroString));
            }
        }
    }

    public bool MacroDone => System.Convert.ToBoolean(PlcEngine.plcDllInputActive(MacroNum, 0, (int)PlcConstants.plcInputTypes.macroDone));

    public override void updateRuntimeData()
    {
        updateProperty(nameof(MacroDone));
    }

    public PlcMacro(int macroNum)
    {
        MacroNum = macroNum + 1;
        // Assigning "" over the initial null counts as a change and raises a notification.
        MacroString = "";
    }
}
