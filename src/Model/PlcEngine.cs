/*
 * Declares the managed entry points into a native PLC core library. Each method is a static extern
 * binding to one exported function, and the class holds no managed logic of its own. Callers use
 * the Set functions to configure rungs, timers, counters, comparators, alarms, analog channels and
 * the clock, and read them back with the Get functions. They drive execution through calls such as
 * the rung and timer processing functions. All of this state lives inside the native library, so
 * it persists between calls and every user of this class shares it. Nothing on the managed side
 * enforces any call order.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace PLCSim.Model
{
    /// <summary>
    /// The class is static, so it carries no instance state. Every member is a direct P/Invoke
    /// binding, so the runtime loads the library lazily on the first call to any of them. A missing
    /// DLL or export therefore surfaces as an exception at that call rather than at startup.
    /// </summary>
    internal static class PlcEngine
    {

        /// <summary>
        /// This is a bare file name with no directory, so the runtime resolves it through the
        /// normal DLL search order. Every declaration below shares this one constant, so changing
        /// it retargets all of them at once.
        /// </summary>
        const String dllPath = @"TReXPlcCore.dll";

        /// <summary>
        /// No EntryPoint or CallingConvention is given, so each binding looks up an export with
        /// exactly the method's own name and uses the platform default calling convention. Renaming
        /// any method here breaks its lookup.
        /// </summary>
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungInputs(int rung, byte input);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungInputSlave(int rung, byte input);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungInputTypes(int rung, byte input);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungAssociatedOutput(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungAssociatedOutputSlave(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungAssociatedOutputType(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllGetRungType(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungInputs(int rung, byte input, byte inputVal);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungInputSlave(int rung, byte input, byte inputVal);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungInputTypes(int rung, byte input, byte inputVal);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungAssociatedOutput(int rung, byte associatedOutput);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungAssociatedOutputSlave(int rung, byte associatedOutputSlave);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungAssociatedOutputType(int rung, byte associatedOutputType);
        [DllImport(dllPath)]
        public static extern byte plcDllSetRungType(int rung, byte rungType);
        [DllImport(dllPath)]
        public static extern byte plcDllProcessRung(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllRungIsEnergised(int rung);
        [DllImport(dllPath)]
        public static extern byte plcDllGetOutputNameString(int rung, byte[] outputStr, byte displayOutput);
        [DllImport(dllPath)]
        public static extern byte plcDllGetInputNameString(int rung, byte[] inputStr, byte input, byte displayInput);
        /// <summary>
        /// This returns nothing, so its effect can only be observed afterwards through the timer
        /// getters, such as the current-value and attribute reads.
        /// </summary>
        [DllImport(dllPath)]
        public static extern void plcDllProcessTimers();
        [DllImport(dllPath)]
        public static extern int plcDllConfigCmdProcess(byte[] inputCmdStr, byte[] outputStr, int maxSize);
        [DllImport(dllPath)]
        public static extern byte plcDllSetTimerType(int timer, byte type);
        [DllImport(dllPath)]
        public static extern byte plcDllGetTimerType(int timer);
        [DllImport(dllPath)]
        public static extern byte plcDllSetTimerValue(int timer, int timerValue);
        [DllImport(dllPath)]
        public static extern int plcDllGetTimerValue(int timer);
        [DllImport(dllPath)]
        public static extern int plcDllGetTimerCurrent(int timer);
        [DllImport(dllPath)]
        public static extern byte plcDllGetTimerAttr(int timer);
        [DllImport(dllPath)]
        public static extern byte plcDllSetCounterType(int cntrNum, byte type);
        [DllImport(dllPath)]
        public static extern byte plcDllGetCounterType(int cntrNum);
        [DllImport(dllPath)]
        public static extern byte plcDllSetCounterValue(int cntrNum, int value);
        [DllImport(dllPath)]
        public static extern int plcDllGetCounterValue(int cntrNum);
        [DllImport(dllPath)]
        public static extern int plcDllGetCounterCurrent(int cntrNum);
        [DllImport(dllPath)]
        public static extern byte plcDllGetCounterAttr(int cntrNum);
        [DllImport(dllPath)]
        public static extern byte plcDllSetComparatorLevel(int comparatorNum, int level);
        [DllImport(dllPath)]
        public static extern int plcDllGetComparatorLevel(int comparatorNum);
        [DllImport(dllPath)]
        public static extern byte plcDllSetComparatorSource(int comparatorNum, byte source);
        [DllImport(dllPath)]
        public static extern byte plcDllGetComparatorSource(int comparatorNum);
        [DllImport(dllPath)]
        public static extern byte plcDllSetWorkingBit(int workingBit, byte val);
        [DllImport(dllPath)]
        public static extern byte plcDllGetWorkingBit(int workingBit);
        [DllImport(dllPath)]
        public static extern byte plcDllSetHoldBit(int holdBit, byte val);
        [DllImport(dllPath)]
        public static extern byte plcDllGetHoldBit(int holdBit);
        [DllImport(dllPath)]
        public static extern byte plcDllSetDigitalOutput(byte output, byte slave, byte val);
        [DllImport(dllPath)]
        public static extern byte plcDllGetDigitalOutput(int output, byte slave);
        [DllImport(dllPath)]
        public static extern byte plcDllSetDigitalInput(byte input, byte slave, byte val);
        [DllImport(dllPath)]
        public static extern byte plcDllGetDigitalInput(int input, byte slave);
        [DllImport(dllPath)]
        public static extern void plcDllUpdateSlaveDigitalOutputs();
        [DllImport(dllPath)]
        public static extern void plcDllClearRuntimeData();
        [DllImport(dllPath)]
        public static extern byte plcDllInputActive(int plcInput, byte slave, byte type);

        /// <summary>
        /// Each alarm's on and off points are set through separate one-byte day, hour and minute
        /// calls. Setting one alarm fully therefore takes up to six calls, with no managed check
        /// between them.
        /// </summary>
        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOnDay(int alarm, byte day);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOnHour(int alarm, byte hour);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOnMinute(int alarm, byte minute);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOffDay(int alarm, byte day);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOffHour(int alarm, byte hour);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAlarmOffMinute(int alarm, byte minute);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOnDay(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOnHour(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOnMinute(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOffDay(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOffHour(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAlarmOffMinute(int alarm);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelMode(int analogChannel, byte mode);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAnChannelMode(int analogChannel);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelSetValue(int analogChannel, int setValue);

        [DllImport(dllPath)]
        public static extern int plcDllGetAnChannelSetValue(int analogChannel);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelOutSlave(int analogChannel, byte slave);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAnChannelOutSlave(int analogChannel);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelInSlave(int analogChannel, byte slave);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAnChannelInSlave(int analogChannel);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelOutDac(int analogChannel, byte dac);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAnChannelOutDac(int analogChannel);

        [DllImport(dllPath)]
        public static extern byte plcDllSetAnChannelInAdc(int analogChannel, byte adc);

        [DllImport(dllPath)]
        public static extern byte plcDllGetAnChannelInAdc(int analogChannel);

        [DllImport(dllPath)]
        public static extern int plcDllGetDac(byte slave, byte dacChannel);

        /// <summary>
        /// This export name lacks the Dll infix used by most of its neighbours. Because the entry
        /// point is taken from the method name, this exact spelling must exist in the library.
        /// </summary>
        [DllImport(dllPath)]
        public static extern byte plcSetDac(byte slave, byte dacNum, int dacCount);

        /// <summary>
        /// This follows the same naming rule as the DAC setter above, so the method name must match
        /// the export exactly.
        /// </summary>
        [DllImport(dllPath)]
        public static extern int plcGetBuildNumber();

        [DllImport(dllPath)]
        public static extern byte plcDllSetRTCWeekDay(byte day);

        [DllImport(dllPath)]
        public static extern byte plcDllSetRTCHour(byte hour);

        [DllImport(dllPath)]
        public static extern byte plcDllSetRTCMin(byte minute);

        [DllImport(dllPath)]
        public static extern byte plcDllGetRTCWeekDay();

        [DllImport(dllPath)]
        public static extern byte plcDllGetRTCHour();

        [DllImport(dllPath)]
        public static extern byte plcDllGetRTCMin();

        [DllImport(dllPath)]
        public static extern byte plcDllAlarmReset();

        
        [DllImport(dllPath)]
        public static extern byte plcDllSetAnalogInput(byte input, byte slave, int val);
        /// <summary>
        /// The input index is declared here as a two-byte short, while the setter above takes a
        /// byte. A caller passing one index to both has to stay within 0 to 255.
        /// </summary>
        [DllImport(dllPath)]
        public static extern int plcDllGetAnalogInput(short input, byte slave);

        /// <summary>
        /// Rung indices are passed as byte here, so only 0 to 255 can reach the insert, delete,
        /// copy and paste calls, whereas the other rung functions accept an int.
        /// </summary>
        [DllImport(dllPath)]
        public static extern byte plcDllInsertRung(byte rung);
        
        [DllImport(dllPath)]
        public static extern byte plcDllDeleteRung(byte rung);

        [DllImport(dllPath)]
        public static extern byte plcDllCopyRung(byte rung);

        [DllImport(dllPath)]
        public static extern byte plcDllPasteRung(byte rung);

        /// <summary>
        /// This is a parameterless void export. Whatever setup it performs happens inside the
        /// library, and nothing in this class requires it to be called before the other functions.
        /// </summary>
        [DllImport(dllPath)]
        public static extern void plcDllInit();


        
    }
}
