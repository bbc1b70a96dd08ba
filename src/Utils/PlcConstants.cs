/*
 * Defines the fixed sizes of the simulated PLC and the numeric codes for its rung, timer, counter,
 * input, output, analog and run-state types. It also holds lookup tables from those codes to item
 * counts and display names. The tables are keyed by the enum values cast to int, so callers
 * convert in both directions through them, as AnalogOutputValue does with reverse lookups by name.
 * None of the tables has an entry for a last member.
 */
using System.Collections.Generic;

namespace PLCSim.Utils
{
    public static class PlcConstants
    {
        /// <summary>
        /// Each enum here ends with last, whose value equals the number of members before it, e.g.
        /// 3 in this enum and 26 for plcInputTypes.
        /// </summary>
        public enum plcRungTypes
        {
            unused,
            main,
            branch,
            last
        }

        public enum plcTimerTypes
        {
            tOn,
            tOff,
            rtOn,
            last
        }

        public enum plcCounterTypes
        {
            ctu,
            last
        }

        /// <summary>
        /// Every input type is followed by its inverted variant, so base types are even and
        /// inverted ones odd: normal 0, normalInv 1, timerEnable 2, up to grt 24 and grtInv 25.
        /// </summary>
        public enum plcInputTypes
        {
            normal,
            normalInv,
            timerEnable,
            timerEnableInv,
            timerTiming,
            timerTimingInv,
            timerDone,
            timerDoneInv,
            counterEnable,
            counterEnableInv,
            counterCounting,
            counterCountingInv,
            counterDone,
            counterDoneInv,
            output,
            outputInv,
            bit,
            bitInv,
            holdBit,
            holdBitInv,
            macroDone,
            macroDoneInv,
            alarmEnable,
            alarmEnableInv,
            grt,
            grtInv,
            last
        }

        /// <summary>
        /// Values run from normal 0 to analogOut 16, with each set or reset variant placed after
        /// its base type where one exists.
        /// </summary>
        public enum plcOutputTypes
        {
            normal,
            normalSet,
            normalReset,
            timer,
            timerReset,
            counter,
            counterReset,
            bit,
            bitSet,
            bitReset,
            holdBit,
            holdBitSet,
            holdBitReset,
            macro,
            macroReset,
            alarmReset,
            analogOut,
            last
        }

        public enum plcComparatorSources
        {
            adc1,
            adc2,
            last
        }

        public enum plcAnalogOutputs
        {
            dac1,
            dac2,
            last
        }

        public enum plcAnalogOutputModes
        {
            set,
            tracking,
            last
        }

        /// <summary>
        /// disabled is 0 and enabled is 1, so inputN has the value N + 1; for example, input12 is
        /// 13.
        /// </summary>
        public enum plcRunStateTypes
        {
            disabled,
            enabled,       
            input1,
            input2,
            input3,
            input4,
            input5,
            input6,
            input7,
            input8,
            input9,
            input10,
            input11,
            input12,
            last
        }

        /// <summary>
        /// Each member is a single bit, so states combine with |. For example, timerTiming |
        /// timerDone is 0b0000_0110, or 6, and the top member, enabled, is 64.
        /// </summary>
        public enum plcTimerCounterFlags
        {
            timerEnabled    =0b0000_0001,
            timerTiming     =0b0000_0010,
            timerDone       =0b0000_0100,
            counterEnabled  =0b0000_1000,
            counterCounting =0b0001_0000,
            counterDone     =0b0010_0000,
            enabled         =0b0100_0000
        }

        /// <summary>
        /// Sizes of the simulated controller; for example, 252 rungs with 3 inputs each give 756
        /// input positions.
        /// </summary>
        public const int plcRungs = 252;
        public const int plcInputsPerRung = 3;
        public const int inputs = 12;
        public const int plcTimers = 32;
        public const int plcCounters = 16;
        public const int outputs = 8;
        public const int plcAlarms = 16;
        public const int plcComparators = 16;
        public const int bits = 64;
        public const int holdBits = 16;
        public const int macros = 64;
        public const int maxSlaves = 9;
        public const int analogOutputs = 16;

        /// <summary>
        /// Distinct selector values 0 to 3 for the kind of item being edited.
        /// </summary>
        public const int editTimer = 0;
        public const int editCounter = 1;
        public const int editMacro = 2;
        public const int editComparator = 3;

        /// <summary>
        /// The two ADC inputs and two DAC outputs match the two entries each in
        /// comparatorSourceDictionary and analogOutputDictionary. AnalogOutputValue uses these
        /// counts to build its choice lists.
        /// </summary>
        public const int adcInputs = 2;
        public const int dacOutputs = 2;
        public const int maxAnnotationsPerObject = 6;

        /// <summary>
        /// Number of addressable items for each base input type; for example, timerDone gives 32.
        /// Inverted types have no entry, so indexing with normalInv (1) throws KeyNotFoundException
        /// and GetValueOrDefault gives 0.
        /// </summary>
        public static readonly Dictionary<int, int> availableInputNumsDictionary = new Dictionary<int, int>()
        { {(int)plcInputTypes.normal, inputs},
          {(int)plcInputTypes.timerEnable, plcTimers},
          {(int)plcInputTypes.timerTiming, plcTimers},
          {(int)plcInputTypes.timerDone, plcTimers},
          {(int)plcInputTypes.counterEnable, plcCounters},
          {(int)plcInputTypes.counterCounting, plcCounters},
          {(int)plcInputTypes.counterDone, plcCounters},
          {(int)plcInputTypes.output, outputs},
          {(int)plcInputTypes.bit, bits},
          {(int)plcInputTypes.holdBit, holdBits},
          {(int)plcInputTypes.macroDone, macros},
          {(int)plcInputTypes.alarmEnable, plcAlarms},
          {(int)plcInputTypes.grt, plcComparators} };

        /// <summary>
        /// Every output type up to analogOut has an entry, and set and reset variants share the
        /// count of their base. For example, bitSet and bitReset both give 64, and analogOut gives
        /// 16.
        /// </summary>
        public static readonly Dictionary<int, int> availableOutputNumsDictionary = new Dictionary<int, int>()
        { {(int)plcOutputTypes.normal, outputs},
          {(int)plcOutputTypes.normalSet, outputs},
          {(int)plcOutputTypes.normalReset, outputs},
          {(int)plcOutputTypes.timer, plcTimers},
          {(int)plcOutputTypes.timerReset, plcTimers},
          {(int)plcOutputTypes.counter, plcCounters},
          {(int)plcOutputTypes.counterReset, plcCounters},
          {(int)plcOutputTypes.bit, bits},
          {(int)plcOutputTypes.bitSet, bits},
          {(int)plcOutputTypes.bitReset, bits},
          {(int)plcOutputTypes.holdBit, holdBits},
          {(int)plcOutputTypes.holdBitSet, holdBits},
          {(int)plcOutputTypes.holdBitReset, holdBits},
          {(int)plcOutputTypes.macro, macros},
          {(int)plcOutputTypes.macroReset, macros},
          {(int)plcOutputTypes.alarmReset, plcAlarms},
          {(int)plcOutputTypes.analogOut, analogOutputs}};

        /// <summary>
        /// One- or two-letter codes for the base input types. plcInputTypes.output uses "Q", the
        /// same code outputTypeShortDictionary gives a normal output.
        /// </summary>
        public static readonly Dictionary<int, string> inputTypeShortDictionary = new Dictionary<int, string>()
        { {(int)plcInputTypes.normal,"I"},
          {(int)plcInputTypes.timerEnable,"TE"},
          {(int)plcInputTypes.timerTiming,"TT"},
          {(int)plcInputTypes.timerDone,"TD"},
          {(int)plcInputTypes.counterEnable,"CE"},
          {(int)plcInputTypes.counterCounting,"CC"},
          {(int)plcInputTypes.counterDone,"CD"},
          {(int)plcInputTypes.output,"Q"},
          {(int)plcInputTypes.bit,"B"},
          {(int)plcInputTypes.holdBit,"H"},
          {(int)plcInputTypes.macroDone,"MD"},
          {(int)plcInputTypes.alarmEnable,"AE"},
          {(int)plcInputTypes.grt,"G"}        };

        /// <summary>
        /// Full names keyed like inputTypeShortDictionary; inverted types have no names of their
        /// own here either.
        /// </summary>
        public static readonly Dictionary<int, string> inputTypeLongDictionary = new Dictionary<int, string>()
        { {(int)plcInputTypes.normal,"Digital Input"},
          {(int)plcInputTypes.timerEnable,"Timer Enable"},
          {(int)plcInputTypes.timerTiming,"Timer Timing"},
          {(int)plcInputTypes.timerDone,"Timer Done"},
          {(int)plcInputTypes.counterEnable,"Counter Enable"},
          {(int)plcInputTypes.counterCounting,"Counter Counting"},
          {(int)plcInputTypes.counterDone,"Counter Done"},
          {(int)plcInputTypes.output,"Digital Output"},
          {(int)plcInputTypes.bit,"Work Bit"},
          {(int)plcInputTypes.holdBit,"Hold Bit"},
          {(int)plcInputTypes.macroDone,"Macro Done"},
          {(int)plcInputTypes.alarmEnable,"Alarm Enable"},
          {(int)plcInputTypes.grt,"Comparator"}        };

        /// <summary>
        /// Codes for every output type, where set and reset variants add a leading S or R to the
        /// base code. For example, bit "B" becomes "SB" and "RB", while normalSet and normalReset
        /// use a bare "S" and "R".
        /// </summary>
        public static readonly Dictionary<int, string> outputTypeShortDictionary = new Dictionary<int, string>()
        { {(int)plcOutputTypes.normal,"Q"},
          {(int)plcOutputTypes.normalSet,"S"},
          {(int)plcOutputTypes.normalReset,"R"},
          {(int)plcOutputTypes.timer,"T"},
          {(int)plcOutputTypes.timerReset,"RT"},
          {(int)plcOutputTypes.counter,"C"},
          {(int)plcOutputTypes.counterReset,"RC"},
          {(int)plcOutputTypes.bit,"B"},
          {(int)plcOutputTypes.bitSet,"SB"},
          {(int)plcOutputTypes.bitReset,"RB"},
          {(int)plcOutputTypes.holdBit,"H"},
          {(int)plcOutputTypes.holdBitSet,"SH"},
          {(int)plcOutputTypes.holdBitReset,"RH"},
          {(int)plcOutputTypes.macro,"M"},
          {(int)plcOutputTypes.macroReset,"RM"},
          {(int)plcOutputTypes.alarmReset,"RA"},
          {(int)plcOutputTypes.analogOut,"D"}        };

        public static readonly Dictionary<int, string> outputTypeLongDictionary = new Dictionary<int, string>()
        { {(int)plcOutputTypes.normal,"Digital Output"},
          {(int)plcOutputTypes.normalSet,"Set Output"},
          {(int)plcOutputTypes.normalReset,"Reset Output"},
          {(int)plcOutputTypes.timer,"Timer"},
          {(int)plcOutputTypes.timerReset,"Reset Timer"},
          {(int)plcOutputTypes.counter,"Counter"},
          {(int)plcOutputTypes.counterReset,"Reset Counter"},
          {(int)plcOutputTypes.bit,"Work Bit"},
          {(int)plcOutputTypes.bitSet,"Set Work Bit"},
          {(int)plcOutputTypes.bitReset,"Reset Work Bit"},
          {(int)plcOutputTypes.holdBit,"Hold Bit"},
          {(int)plcOutputTypes.holdBitSet,"Set Hold Bit"},
          {(int)plcOutputTypes.holdBitReset,"Reset Hold Bit"},
          {(int)plcOutputTypes.macro,"Macro"},
          {(int)plcOutputTypes.macroReset,"Reset Macro"},
          {(int)plcOutputTypes.alarmReset,"Reset Alarm"},
          {(int)plcOutputTypes.analogOut,"Analog Output"} };

        /// <summary>
        /// Ten entries with keys 0 to 9, where 0 is the local unit and 1 to 9 are the remote ones.
        /// </summary>
        public static readonly Dictionary<int, string> slaveNameDictionary = new Dictionary<int, string>()
        { {0,"Local"},
          {1,"Remote 1"},
          {2,"Remote 2"},
          {3,"Remote 3"},
          {4,"Remote 4"},
          {5,"Remote 5"},
          {6,"Remote 6"},
          {7,"Remote 7"},
          {8,"Remote 8"},        
          {9,"Remote 9"} };

        /// <summary>
        /// Covers only unused, main and branch, and unused is shown as "None".
        /// </summary>
        public static readonly Dictionary<int, string> rungTypeDictionary = new Dictionary<int, string>()
        { {(int)plcRungTypes.unused, "None"},
          {(int)plcRungTypes.main, "Main"},
          {(int)plcRungTypes.branch, "Branch"} };

        /// <summary>
        /// These short names and the long ones below share the keys tOn 0, tOff 1 and rtOn 2.
        /// </summary>
        public static readonly Dictionary<int, string> timerTypeShortDictionary = new Dictionary<int, string>()
        { { (int)plcTimerTypes.tOn,"TON"},
          { (int)plcTimerTypes.tOff, "TOFF" },
          { (int)plcTimerTypes.rtOn, "RTON" } };

        public static readonly Dictionary<int, string> timerTypeLongDictionary = new Dictionary<int, string>()
        { { (int)plcTimerTypes.tOn,"On"},
          { (int)plcTimerTypes.tOff, "Off" },
          { (int)plcTimerTypes.rtOn, "Retentive On" } };

        public static readonly Dictionary<int, string> counterTypeLongDictionary = new Dictionary<int, string>()
        { { (int)plcCounterTypes.ctu,"Count Up"} };

        public static readonly Dictionary<int, string> counterTypeShortDictionary = new Dictionary<int, string>()
        { { (int)plcCounterTypes.ctu,"CTU" } };

        /// <summary>
        /// Key 0 maps to "ADC 1" and key 1 to "ADC 2", so each display number is one above its key.
        /// </summary>
        public static readonly Dictionary<int, string> comparatorSourceDictionary = new Dictionary<int, string>()
        { { (int)plcComparatorSources.adc1,"ADC 1"},
          { (int)plcComparatorSources.adc2, "ADC 2" } };

        public static readonly Dictionary<int, string> analogOutModeDictionary = new Dictionary<int, string>()
        { { (int)plcAnalogOutputModes.set,"Set Value"},
          { (int)plcAnalogOutputModes.tracking, "Tracking"} };

        public static readonly Dictionary<int, string> analogOutputDictionary = new Dictionary<int, string>()
        { { (int)plcAnalogOutputs.dac1,"DAC 1"},
          { (int)plcAnalogOutputs.dac2, "DAC 2"} };

        /// <summary>
        /// Key 0 means any day, and 1 to 7 run Monday to Sunday. This differs from
        /// System.DayOfWeek, where Sunday is 0 and Monday 1, so casting a DayOfWeek straight to a
        /// key would turn Sunday into "Any".
        /// </summary>
        public static readonly Dictionary<int, string> alarmDaysDictionary = new Dictionary<int, string>()
        { { 0,"Any"},
          { 1, "Monday"},
          { 2, "Tuesday"},
          { 3, "Wednesday"},
          { 4, "Thursday"},
          { 5, "Friday"},
          { 6, "Saturday"},
          { 7, "Sunday"} };

    }
}
