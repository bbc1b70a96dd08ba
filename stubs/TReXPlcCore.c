/*
 * TReXPlcCore stand-in.
 *
 * A plain replacement for the device maker's controller core library (TReXPlcCore.dll), so the
 * simulator can be built and tested on Linux. It keeps the whole controller state in memory and
 * implements the exports the simulator calls through PlcEngine.cs. It is not the real core.
 *
 * Build: gcc -shared -fPIC -o TReXPlcCore.dll stubs/TReXPlcCore.c
 */
#include <ctype.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define STUB_BUILD_NUMBER 1

/* Sizes from PlcConstants.cs; units 0..9 each have DIG_INPUTS, DIG_OUTPUTS, ADCS and DACS. */
enum {
    RUNGS = 252, RUNG_INPUTS = 3, TIMERS = 32, COUNTERS = 16, COMPARATORS = 16, ALARMS = 16,
    WORK_BITS = 64, HOLD_BITS = 16, MACROS = 64, CHANNELS = 16,
    UNITS = 10, DIG_INPUTS = 12, DIG_OUTPUTS = 8, ADCS = 2, DACS = 2
};

/* Config lines longer than this are malformed; SAVE never writes one this long. */
#define LINE_MAX_LEN 96

typedef unsigned char byte;

enum { RUNG_UNUSED, RUNG_MAIN, RUNG_BRANCH };
enum { TIMER_ON_DELAY, TIMER_OFF_DELAY, TIMER_RETENTIVE };
enum { MODE_SET_VALUE, MODE_TRACKING };
enum { DAY, HOUR, MINUTE };

/* PlcConstants.plcInputTypes: plain kinds are even, kind + 1 is the inverted twin. */
enum {
    IN_DIGITAL = 0, IN_TIMER_ENABLE = 2, IN_TIMER_TIMING = 4, IN_TIMER_DONE = 6,
    IN_COUNTER_ENABLE = 8, IN_COUNTER_COUNTING = 10, IN_COUNTER_DONE = 12, IN_OUTPUT = 14,
    IN_WORK_BIT = 16, IN_HOLD_BIT = 18, IN_MACRO_DONE = 20, IN_ALARM = 22, IN_COMPARATOR = 24,
    IN_KINDS = 26
};

/* PlcConstants.plcOutputTypes; each plain/set/reset triple is consecutive. */
enum {
    OUT_NORMAL, OUT_SET, OUT_RESET, OUT_TIMER, OUT_TIMER_RESET, OUT_COUNTER, OUT_COUNTER_RESET,
    OUT_BIT, OUT_BIT_SET, OUT_BIT_RESET, OUT_HOLD, OUT_HOLD_SET, OUT_HOLD_RESET,
    OUT_MACRO, OUT_MACRO_RESET, OUT_ALARM_RESET, OUT_ANALOG, OUT_KINDS
};

/* Attribute bits, as PlcTimer.cs and PlcCounter.cs read them. */
enum {
    T_ENABLED = 0x01, T_TIMING = 0x02, T_DONE = 0x04,
    C_ENABLED = 0x08, C_COUNTING = 0x10, C_DONE = 0x20
};

/* How many objects each plain input kind (indexed by kind / 2) and each output kind can name. */
static const int inputCount[IN_KINDS / 2] = {
    DIG_INPUTS, TIMERS, TIMERS, TIMERS, COUNTERS, COUNTERS, COUNTERS,
    DIG_OUTPUTS, WORK_BITS, HOLD_BITS, MACROS, ALARMS, COMPARATORS
};
static const int outputCount[OUT_KINDS] = {
    DIG_OUTPUTS, DIG_OUTPUTS, DIG_OUTPUTS, TIMERS, TIMERS, COUNTERS, COUNTERS,
    WORK_BITS, WORK_BITS, WORK_BITS, HOLD_BITS, HOLD_BITS, HOLD_BITS,
    MACROS, MACROS, ALARMS, CHANNELS
};

typedef struct { byte kind, num, unit; } Operand;   /* num is 1-based, 0 = none */

typedef struct { byte type; Operand in[RUNG_INPUTS], out; } RungConfig;
/* energised is the last result, which is also the previous result for the counter edge */
typedef struct { RungConfig cfg; byte energised; } Rung;
typedef struct { byte type, attr; int preset, current; } TimerCounter;
/* on/off times: day (0 = any), hour + 1 (0 = any), minute */
typedef struct { byte on[3], off[3], active; } Alarm;
typedef struct { byte mode, outUnit, inUnit, outDac, inAdc; int setValue; } AnalogChannel;
typedef struct { byte in[DIG_INPUTS], out[DIG_OUTPUTS]; int adc[ADCS], dac[DACS]; } Unit;

static struct {
    Rung rung[RUNGS];
    RungConfig clipboard;
    TimerCounter timer[TIMERS], counter[COUNTERS];
    int compLevel[COMPARATORS];
    byte compSource[COMPARATORS];
    Alarm alarm[ALARMS];
    AnalogChannel channel[CHANNELS];
    byte workBit[WORK_BITS], holdBit[HOLD_BITS], macroDone[MACROS];
    Unit unit[UNITS];
    byte rtcDay, rtcHour, rtcMin;
} plc;

static int valid(int index, int count) { return index >= 0 && index < count; }

static int unitValid(int index, int count, int unit) { return valid(index, count) && unit < UNITS; }

static void setFlag(byte *attr, byte bits, int on)
{
    if (on)
        *attr |= bits;
    else
        *attr &= (byte)~bits;
}

/* Setter body: 0 when done, 1 (and no change) when an index or unit is out of range. */
#define SET_IF(ok, assignment) do { if (!(ok)) return 1; assignment; return 0; } while (0)

/* ---- Per-object getters and setters ---- */

#define GETTER(getter, type, count, field)                                              \
    EXPORT type getter(int i) { return valid(i, count) ? plc.field : 0; }

#define ACCESSORS(getter, setter, type, count, field, valueOk)                         \
    GETTER(getter, type, count, field)                                                 \
    EXPORT byte setter(int i, type v) { SET_IF(valid(i, count) && (valueOk), plc.field = v); }

#define INPUT_ACCESSORS(getter, setter, field, valueOk)                                \
    EXPORT byte getter(int r, byte k)                                                  \
    {                                                                                  \
        return valid(r, RUNGS) && k < RUNG_INPUTS ? plc.rung[r].cfg.in[k].field : 0;   \
    }                                                                                  \
    EXPORT byte setter(int r, byte k, byte v)                                          \
    {                                                                                  \
        SET_IF(valid(r, RUNGS) && k < RUNG_INPUTS && (valueOk),                        \
               plc.rung[r].cfg.in[k].field = v);                                       \
    }

ACCESSORS(plcDllGetRungType, plcDllSetRungType, byte, RUNGS, rung[i].cfg.type, 1)
ACCESSORS(plcDllGetRungAssociatedOutputType, plcDllSetRungAssociatedOutputType, byte, RUNGS,
          rung[i].cfg.out.kind, 1)
ACCESSORS(plcDllGetRungAssociatedOutput, plcDllSetRungAssociatedOutput, byte, RUNGS,
          rung[i].cfg.out.num, 1)
ACCESSORS(plcDllGetRungAssociatedOutputSlave, plcDllSetRungAssociatedOutputSlave, byte, RUNGS,
          rung[i].cfg.out.unit, v < UNITS)
INPUT_ACCESSORS(plcDllGetRungInputTypes, plcDllSetRungInputTypes, kind, 1)
INPUT_ACCESSORS(plcDllGetRungInputs, plcDllSetRungInputs, num, 1)
INPUT_ACCESSORS(plcDllGetRungInputSlave, plcDllSetRungInputSlave, unit, v < UNITS)

ACCESSORS(plcDllGetTimerType, plcDllSetTimerType, byte, TIMERS, timer[i].type, 1)
ACCESSORS(plcDllGetTimerValue, plcDllSetTimerValue, int, TIMERS, timer[i].preset, 1)
ACCESSORS(plcDllGetCounterType, plcDllSetCounterType, byte, COUNTERS, counter[i].type, 1)
ACCESSORS(plcDllGetCounterValue, plcDllSetCounterValue, int, COUNTERS, counter[i].preset, 1)
ACCESSORS(plcDllGetComparatorLevel, plcDllSetComparatorLevel, int, COMPARATORS, compLevel[i], 1)
ACCESSORS(plcDllGetComparatorSource, plcDllSetComparatorSource, byte, COMPARATORS,
          compSource[i], v < ADCS)

ACCESSORS(plcDllGetAlarmOnDay, plcDllSetAlarmOnDay, byte, ALARMS, alarm[i].on[DAY], 1)
ACCESSORS(plcDllGetAlarmOnHour, plcDllSetAlarmOnHour, byte, ALARMS, alarm[i].on[HOUR], 1)
ACCESSORS(plcDllGetAlarmOnMinute, plcDllSetAlarmOnMinute, byte, ALARMS, alarm[i].on[MINUTE], 1)
ACCESSORS(plcDllGetAlarmOffDay, plcDllSetAlarmOffDay, byte, ALARMS, alarm[i].off[DAY], 1)
ACCESSORS(plcDllGetAlarmOffHour, plcDllSetAlarmOffHour, byte, ALARMS, alarm[i].off[HOUR], 1)
ACCESSORS(plcDllGetAlarmOffMinute, plcDllSetAlarmOffMinute, byte, ALARMS, alarm[i].off[MINUTE], 1)

ACCESSORS(plcDllGetAnChannelMode, plcDllSetAnChannelMode, byte, CHANNELS, channel[i].mode, 1)
ACCESSORS(plcDllGetAnChannelSetValue, plcDllSetAnChannelSetValue, int, CHANNELS,
          channel[i].setValue, 1)
ACCESSORS(plcDllGetAnChannelOutSlave, plcDllSetAnChannelOutSlave, byte, CHANNELS,
          channel[i].outUnit, v < UNITS)
ACCESSORS(plcDllGetAnChannelInSlave, plcDllSetAnChannelInSlave, byte, CHANNELS,
          channel[i].inUnit, v < UNITS)
ACCESSORS(plcDllGetAnChannelOutDac, plcDllSetAnChannelOutDac, byte, CHANNELS,
          channel[i].outDac, v < DACS)
ACCESSORS(plcDllGetAnChannelInAdc, plcDllSetAnChannelInAdc, byte, CHANNELS,
          channel[i].inAdc, v < ADCS)

GETTER(plcDllGetTimerCurrent, int, TIMERS, timer[i].current)
GETTER(plcDllGetTimerAttr, byte, TIMERS, timer[i].attr)
GETTER(plcDllGetCounterCurrent, int, COUNTERS, counter[i].current)
GETTER(plcDllGetCounterAttr, byte, COUNTERS, counter[i].attr)
GETTER(plcDllGetWorkingBit, byte, WORK_BITS, workBit[i])
GETTER(plcDllGetHoldBit, byte, HOLD_BITS, holdBit[i])
GETTER(plcDllRungIsEnergised, byte, RUNGS, rung[i].energised)

/* Bits are stored as 0/1. */
EXPORT byte plcDllSetWorkingBit(int b, byte v) { SET_IF(valid(b, WORK_BITS), plc.workBit[b] = !!v); }
EXPORT byte plcDllSetHoldBit(int b, byte v) { SET_IF(valid(b, HOLD_BITS), plc.holdBit[b] = !!v); }

/* ---- Unit I/O: getter(number, unit), setter(number, unit, value) ---- */

#define UNIT_ACCESSORS(getter, setter, getIndexType, type, count, array, stored)        \
    EXPORT type getter(getIndexType i, byte u)                                         \
    {                                                                                  \
        return unitValid(i, count, u) ? plc.unit[u].array[i] : 0;                      \
    }                                                                                  \
    EXPORT byte setter(byte i, byte u, type v)                                         \
    {                                                                                  \
        SET_IF(unitValid(i, count, u), plc.unit[u].array[i] = stored);                 \
    }

UNIT_ACCESSORS(plcDllGetDigitalInput, plcDllSetDigitalInput, int, byte, DIG_INPUTS, in, v != 0)
UNIT_ACCESSORS(plcDllGetDigitalOutput, plcDllSetDigitalOutput, int, byte, DIG_OUTPUTS, out, v != 0)
UNIT_ACCESSORS(plcDllGetAnalogInput, plcDllSetAnalogInput, short, int, ADCS, adc, v)

EXPORT void plcDllUpdateSlaveDigitalOutputs(void) {}

EXPORT int plcDllGetDac(byte slave, byte dacChannel)
{
    return unitValid(dacChannel, DACS, slave) ? plc.unit[slave].dac[dacChannel] : 0;
}

/* ---- Clock and alarms ---- */

EXPORT byte plcDllSetRTCWeekDay(byte day) { plc.rtcDay = day; return 0; }
EXPORT byte plcDllSetRTCHour(byte hour) { plc.rtcHour = hour; return 0; }
EXPORT byte plcDllSetRTCMin(byte minute) { plc.rtcMin = minute; return 0; }
EXPORT byte plcDllGetRTCWeekDay(void) { return plc.rtcDay; }
EXPORT byte plcDllGetRTCHour(void) { return plc.rtcHour; }
EXPORT byte plcDllGetRTCMin(void) { return plc.rtcMin; }

EXPORT byte plcDllAlarmReset(void)
{
    for (int a = 0; a < ALARMS; a++)
        plc.alarm[a].active = 0;
    return 0;
}

static int clockMatches(const byte t[3])
{
    return (t[DAY] == 0 || t[DAY] == plc.rtcDay)
        && (t[HOUR] == 0 || t[HOUR] - 1 == plc.rtcHour)
        && t[MINUTE] == plc.rtcMin;
}

/* ---- Inputs and rungs ---- */

static int plainInputOn(int number, int unitIndex, int kind)
{
    int i = number - 1;
    if (!unitValid(i, inputCount[kind / 2], unitIndex))
        return 0;
    const Unit *u = &plc.unit[unitIndex];
    switch (kind) {
    case IN_DIGITAL: return u->in[i];
    case IN_OUTPUT: return u->out[i];
    case IN_TIMER_ENABLE: case IN_TIMER_TIMING: case IN_TIMER_DONE:
        return (plc.timer[i].attr & (T_ENABLED << (kind - IN_TIMER_ENABLE) / 2)) != 0;
    case IN_COUNTER_ENABLE: case IN_COUNTER_COUNTING: case IN_COUNTER_DONE:
        return (plc.counter[i].attr & (C_ENABLED << (kind - IN_COUNTER_ENABLE) / 2)) != 0;
    case IN_WORK_BIT: return plc.workBit[i];
    case IN_HOLD_BIT: return plc.holdBit[i];
    case IN_MACRO_DONE: return plc.macroDone[i];
    case IN_ALARM: return plc.alarm[i].active;
    case IN_COMPARATOR: return u->adc[plc.compSource[i]] > plc.compLevel[i];
    }
    return 0;
}

static int inputOn(int number, int unitIndex, int kind)
{
    return valid(kind, IN_KINDS) && (plainInputOn(number, unitIndex, kind & ~1) ^ (kind & 1));
}

EXPORT byte plcDllInputActive(int number, byte unit, byte kind)
{
    return (byte)inputOn(number, unit, kind);
}

static int allInputsOn(const RungConfig *c)
{
    for (int k = 0; k < RUNG_INPUTS; k++)
        if (c->in[k].num && !inputOn(c->in[k].num, c->in[k].unit, c->in[k].kind))
            return 0;
    return 1;
}

/* mode 0 follows, 1 sets when on, 2 resets when on */
static void driveBit(byte *b, int mode, int on)
{
    if (mode == 0)
        *b = (byte)on;
    else if (on)
        *b = mode == 1;
}

static void driveCounter(TimerCounter *c, int on, int rising)
{
    setFlag(&c->attr, C_ENABLED, on);
    if (rising && !(c->attr & C_DONE))
        c->current++;
    setFlag(&c->attr, C_DONE, c->current >= c->preset);
    setFlag(&c->attr, C_COUNTING, c->current > 0 && c->current < c->preset);
}

static void resetCurrent(TimerCounter *t, byte flags)
{
    t->current = 0;
    setFlag(&t->attr, flags, 0);
}

static void driveOutput(const Operand *out, int on, int rising)
{
    int n = out->num - 1;
    if (out->kind >= OUT_KINDS || !valid(n, outputCount[out->kind]))
        return;
    switch (out->kind) {
    case OUT_NORMAL: case OUT_SET: case OUT_RESET:
        driveBit(&plc.unit[out->unit].out[n], out->kind - OUT_NORMAL, on);
        break;
    case OUT_BIT: case OUT_BIT_SET: case OUT_BIT_RESET:
        driveBit(&plc.workBit[n], out->kind - OUT_BIT, on);
        break;
    case OUT_HOLD: case OUT_HOLD_SET: case OUT_HOLD_RESET:
        driveBit(&plc.holdBit[n], out->kind - OUT_HOLD, on);
        break;
    case OUT_TIMER: setFlag(&plc.timer[n].attr, T_ENABLED, on); break;
    case OUT_COUNTER: driveCounter(&plc.counter[n], on, rising); break;
    case OUT_TIMER_RESET: if (on) resetCurrent(&plc.timer[n], T_TIMING | T_DONE); break;
    case OUT_COUNTER_RESET: if (on) resetCurrent(&plc.counter[n], C_COUNTING | C_DONE); break;
    case OUT_MACRO: case OUT_MACRO_RESET:
        if (on)
            plc.macroDone[n] = out->kind == OUT_MACRO;
        break;
    case OUT_ALARM_RESET: if (on) plc.alarm[n].active = 0; break;
    case OUT_ANALOG:
        if (on) {
            const AnalogChannel *a = &plc.channel[n];
            plc.unit[a->outUnit].dac[a->outDac] =
                a->mode == MODE_TRACKING ? plc.unit[a->inUnit].adc[a->inAdc] : a->setValue;
        }
        break;
    }
}

EXPORT byte plcDllProcessRung(int r)
{
    if (!valid(r, RUNGS))
        return 1;
    Rung *rung = &plc.rung[r];
    int result = 0;
    if (rung->cfg.type == RUNG_MAIN || rung->cfg.type == RUNG_BRANCH)
        result = allInputsOn(&rung->cfg);
    if (rung->cfg.type == RUNG_MAIN) {
        for (int b = r + 1; b < RUNGS && plc.rung[b].cfg.type == RUNG_BRANCH; b++)
            result |= allInputsOn(&plc.rung[b].cfg);
        driveOutput(&rung->cfg.out, result, result && !rung->energised);
    }
    rung->energised = (byte)result;
    return 0;
}

/* Moves rungs from..250 to from+1..251 (down) or from+1..251 to from..250 (up), then empties one. */
static void shiftRungs(int from, int down)
{
    Rung *r = &plc.rung[from];
    memmove(down ? r + 1 : r, down ? r : r + 1, (size_t)(RUNGS - 1 - from) * sizeof *r);
    memset(down ? r : &plc.rung[RUNGS - 1], 0, sizeof *r);
}

EXPORT byte plcDllInsertRung(byte r) { SET_IF(r < RUNGS, shiftRungs(r, 1)); }
EXPORT byte plcDllDeleteRung(byte r) { SET_IF(r < RUNGS, shiftRungs(r, 0)); }

EXPORT byte plcDllCopyRung(byte r) { SET_IF(r < RUNGS, plc.clipboard = plc.rung[r].cfg); }
EXPORT byte plcDllPasteRung(byte r) { SET_IF(r < RUNGS, plc.rung[r].cfg = plc.clipboard); }

/* ---- Timers and alarms, one call = one tick ---- */

static void tickTimer(TimerCounter *t)
{
    int enabled = t->attr & T_ENABLED;
    if (t->type == TIMER_OFF_DELAY) {
        if (enabled) {
            t->current = 0;
            setFlag(&t->attr, T_DONE, 1);
            setFlag(&t->attr, T_TIMING, 0);
        } else if (t->attr & T_DONE) {
            t->current++;
            setFlag(&t->attr, T_TIMING, 1);
            if (t->current >= t->preset)
                setFlag(&t->attr, T_DONE | T_TIMING, 0);
        }
    } else if (enabled) {
        if (t->current < t->preset)
            t->current++;
        setFlag(&t->attr, T_TIMING, t->current < t->preset);
        setFlag(&t->attr, T_DONE, t->current >= t->preset);
    } else if (t->type == TIMER_RETENTIVE) {
        setFlag(&t->attr, T_TIMING, 0);
    } else {
        resetCurrent(t, T_TIMING | T_DONE);
    }
}

EXPORT void plcDllProcessTimers(void)
{
    for (int t = 0; t < TIMERS; t++)
        tickTimer(&plc.timer[t]);
    for (int a = 0; a < ALARMS; a++) {
        if (clockMatches(plc.alarm[a].on))
            plc.alarm[a].active = 1;
        if (clockMatches(plc.alarm[a].off))
            plc.alarm[a].active = 0;
    }
}

/* ---- Configuration commands ---- */

/* Field limits: 0..max, or any int for INT_FIELD. */
#define BYTE_FIELD 255
#define UNIT_FIELD (UNITS - 1)
#define INT_FIELD (-1)
#define MAX_FIELDS 13

typedef struct {
    char prefix;
    int count, fields;
    int max[MAX_FIELDS];
} ItemKind;

static const ItemKind itemKinds[] = {
    { 'R', RUNGS, 13, { BYTE_FIELD, BYTE_FIELD, BYTE_FIELD, UNIT_FIELD, BYTE_FIELD, BYTE_FIELD,
                        UNIT_FIELD, BYTE_FIELD, BYTE_FIELD, UNIT_FIELD, BYTE_FIELD, BYTE_FIELD,
                        UNIT_FIELD } },
    { 'T', TIMERS, 2, { BYTE_FIELD, INT_FIELD } },
    { 'C', COUNTERS, 2, { BYTE_FIELD, INT_FIELD } },
    { 'G', COMPARATORS, 2, { ADCS - 1, INT_FIELD } },
    { 'A', ALARMS, 6, { BYTE_FIELD, BYTE_FIELD, BYTE_FIELD, BYTE_FIELD, BYTE_FIELD, BYTE_FIELD } },
    { 'N', CHANNELS, 6, { BYTE_FIELD, INT_FIELD, UNIT_FIELD, UNIT_FIELD, DACS - 1, ADCS - 1 } },
};
#define ITEM_KINDS (sizeof itemKinds / sizeof itemKinds[0])

#define SYNC(field, slot) ((void)(store ? ((field) = (slot)) : ((slot) = (field))))

/* Copies item i's fields into v (store = 0) or from v into the item (store = 1), in line order:
 * R: type, 3 x (kind, number, unit), output kind, number, unit   T, C: type, preset
 * G: source, level   A: on day, hour, minute, off day, hour, minute
 * N: mode, set value, out unit, in unit, out dac, in adc */
static void syncItem(char prefix, int i, int *v, int store)
{
    switch (prefix) {
    case 'R': {
        RungConfig *c = &plc.rung[i].cfg;
        SYNC(c->type, v[0]);
        for (int k = 0; k <= RUNG_INPUTS; k++) {
            Operand *o = k < RUNG_INPUTS ? &c->in[k] : &c->out;
            SYNC(o->kind, v[1 + 3 * k]);
            SYNC(o->num, v[2 + 3 * k]);
            SYNC(o->unit, v[3 + 3 * k]);
        }
        break;
    }
    case 'T': case 'C': {
        TimerCounter *t = prefix == 'T' ? &plc.timer[i] : &plc.counter[i];
        SYNC(t->type, v[0]);
        SYNC(t->preset, v[1]);
        break;
    }
    case 'G':
        SYNC(plc.compSource[i], v[0]);
        SYNC(plc.compLevel[i], v[1]);
        break;
    case 'A':
        for (int k = 0; k < 3; k++) {
            SYNC(plc.alarm[i].on[k], v[k]);
            SYNC(plc.alarm[i].off[k], v[3 + k]);
        }
        break;
    case 'N': {
        AnalogChannel *a = &plc.channel[i];
        SYNC(a->mode, v[0]);
        SYNC(a->setValue, v[1]);
        SYNC(a->outUnit, v[2]);
        SYNC(a->inUnit, v[3]);
        SYNC(a->outDac, v[4]);
        SYNC(a->inAdc, v[5]);
        break;
    }
    }
}

static int parseNumber(const char **s, long long *out, int allowSign)
{
    const char *p = *s;
    int negative = allowSign && *p == '-';
    long long v = 0;
    if (negative)
        p++;
    if (!isdigit((unsigned char)*p))
        return 0;
    while (isdigit((unsigned char)*p)) {
        v = v * 10 + (*p++ - '0');
        if (v > (long long)INT_MAX + 1)
            return 0;
    }
    *out = negative ? -v : v;
    *s = p;
    return 1;
}

/* "<prefix><index>=<field>,<field>,..." restores one item; nothing changes unless all is valid. */
static int loadItem(const char *line)
{
    const ItemKind *kind = NULL;
    for (size_t k = 0; k < ITEM_KINDS; k++)
        if (line[0] == itemKinds[k].prefix)
            kind = &itemKinds[k];
    if (!kind)
        return -1;

    const char *p = line + 1;
    long long index, value;
    int v[MAX_FIELDS];
    if (!parseNumber(&p, &index, 0) || index >= kind->count)
        return -1;
    for (int f = 0; f < kind->fields; f++) {
        int isInt = kind->max[f] == INT_FIELD;
        if (*p++ != (f == 0 ? '=' : ',') || !parseNumber(&p, &value, isInt))
            return -1;
        if (isInt ? value < INT_MIN || value > INT_MAX : value > kind->max[f])
            return -1;
        v[f] = (int)value;
    }
    if (*p != '\0')
        return -1;
    syncItem(kind->prefix, (int)index, v, 1);
    return 0;
}

/* The stand-in's own command: returns every configuration item (the items SAVE writes) to its
 * defaults and leaves the runtime state (inputs, ADC values, clock, timer values) as it is. */
#define CLEAR_LINE "*CLEAR\n"

static void clearConfiguration(void)
{
    int defaults[MAX_FIELDS] = { 0 };
    for (size_t k = 0; k < ITEM_KINDS; k++)
        for (int i = 0; i < itemKinds[k].count; i++)
            syncItem(itemKinds[k].prefix, i, defaults, 1);
}

/* CLEAR_LINE first, so that replaying the text leaves exactly what it holds, then one line per
 * item not at its defaults (rungs: type != unused); whole lines, within maxSize. */
static void save(byte *out, int maxSize)
{
    int pos = 0, clearLen = (int)strlen(CLEAR_LINE);
    if (!out || maxSize < 0)
        return;
    if (clearLen > maxSize)
        goto done;
    memcpy(out, CLEAR_LINE, (size_t)clearLen);
    pos = clearLen;
    for (size_t k = 0; k < ITEM_KINDS; k++) {
        const ItemKind *kind = &itemKinds[k];
        for (int i = 0; i < kind->count; i++) {
            int v[MAX_FIELDS], used = 0;
            syncItem(kind->prefix, i, v, 0);
            for (int f = 0; f < kind->fields; f++)
                used |= v[f] != 0;
            if (kind->prefix == 'R' ? v[0] == RUNG_UNUSED : !used)
                continue;

            char line[LINE_MAX_LEN + 2];
            int len = snprintf(line, sizeof line, "%c%d", kind->prefix, i);
            for (int f = 0; f < kind->fields; f++)
                len += snprintf(line + len, sizeof line - (size_t)len, "%c%d",
                                f == 0 ? '=' : ',', v[f]);
            line[len++] = '\n';
            if (len > maxSize - pos)
                goto done;
            memcpy(out + pos, line, (size_t)len);
            pos += len;
        }
    }
done:
    if (pos < maxSize)
        out[pos] = '\0';
}

EXPORT int plcDllConfigCmdProcess(byte *cmd, byte *out, int maxSize)
{
    char line[LINE_MAX_LEN + 1];
    int len = 0;
    if (!cmd)
        return -1;
    for (; cmd[len] != '\0' && cmd[len] != '\r' && cmd[len] != '\n'; len++) {
        if (len == LINE_MAX_LEN)
            return -1;
        line[len] = (char)cmd[len];
    }
    line[len] = '\0';

    if (strcmp(line, "*SAVE") == 0) {
        save(out, maxSize);
        return 0;
    }
    if (strcmp(line, "*CLEAR") == 0) {
        clearConfiguration();
        return 0;
    }
    return loadItem(line);
}

/* ---- Whole-state calls ---- */

EXPORT void plcDllClearRuntimeData(void)
{
    for (int u = 0; u < UNITS; u++) {
        memset(plc.unit[u].out, 0, sizeof plc.unit[u].out);
        memset(plc.unit[u].dac, 0, sizeof plc.unit[u].dac);
    }
    for (int t = 0; t < TIMERS; t++)
        resetCurrent(&plc.timer[t], 0xFF);
    for (int c = 0; c < COUNTERS; c++)
        resetCurrent(&plc.counter[c], 0xFF);
    for (int a = 0; a < ALARMS; a++)
        plc.alarm[a].active = 0;
    for (int r = 0; r < RUNGS; r++)
        plc.rung[r].energised = 0;
    memset(plc.workBit, 0, sizeof plc.workBit);
    memset(plc.macroDone, 0, sizeof plc.macroDone);
}

EXPORT void plcDllInit(void) { memset(&plc, 0, sizeof plc); }

EXPORT int plcGetBuildNumber(void) { return STUB_BUILD_NUMBER; }
