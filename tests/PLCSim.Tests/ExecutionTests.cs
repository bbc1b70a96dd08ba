/*
 * Drives the model through its run, pause, stop and debug states and through single scans,
 * checking how inputs, timers, counters, comparators, alarms and branch rungs set outputs and
 * bits. Numbers given to setInput and setOutput are one-based while the model's lists are
 * zero-based, so digital input 3 is plcDigitalInputs[2]. Tests that start free running with plcRun
 * poll with waitFor, while the rest step whole scans with scan so each cycle can be checked.
 */
using PLCSim.Model;
using Xunit;

namespace PLCSim.Tests;

public class ExecutionTests : ModelTestBase
{
    /// <summary>
    /// Polls at half the scan period, up to 100 times, and returns quietly on timeout so the
    /// assertions that follow report the failure.
    /// </summary>
    private static async Task waitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(PlcModel.scanPeriod / 2);
    }

    [Fact]
    public async Task RunningEnergisesAnOutputFromAnInputAndStopClearsIt()
    {
        setInput(0, 0, "Digital Input", 3);
        setOutput(0, "Digital Output", 2);
        // Digital input 3 is list index 2; it is turned on before running so the first scan
        // already sees it.
        model.plcDigitalInputs[2].InputVal = true;

        model.plcRun();
        await waitFor(() => model.plcDigitalOutputs[1].OutputVal);

        Assert.Equal(PlcModel.runStatusRunning, model.RunStatus);
        Assert.True(model.plcDigitalOutputs[1].OutputVal);
        Assert.True(model.plcRungs[0].output.IsEnergized);

        // Stopping clears outputs and rung states but leaves inputs as they were.
        model.plcStop();

        Assert.Equal(PlcModel.runStatusStopped, model.RunStatus);
        Assert.False(model.plcDigitalOutputs[1].OutputVal);
        Assert.False(model.plcRungs[0].output.IsEnergized);
        Assert.True(model.plcDigitalInputs[2].InputVal);
        // Two scan periods later the output is still off, so no scan ran after the stop.
        await Task.Delay(PlcModel.scanPeriod * 2);
        Assert.False(model.plcDigitalOutputs[1].OutputVal);
    }

    [Fact]
    public async Task ABranchRungOrsIntoTheMainRungAndPauseKeepsTheState()
    {
        setInput(0, 0, "Digital Input", 1);
        setOutput(0, "Work Bit", 4);
        setInput(1, 0, "Digital Input", 2, inverted: true);
        // Rung 1 becomes a branch joined to rung 0, so work bit 4 follows DI1 OR NOT DI2: with
        // both inputs off the inverted contact alone energises it.
        model.switchRungType(model.plcRungs[1], 2);

        scan();
        Assert.True(model.plcWorkBits[3].BitValue);

        // DI2 on with DI1 off leaves both paths open, so the bit drops.
        model.plcDigitalInputs[1].InputVal = true;
        scan();
        Assert.False(model.plcWorkBits[3].BitValue);

        model.plcDigitalInputs[0].InputVal = true;
        model.plcRun();
        await waitFor(() => model.plcWorkBits[3].BitValue);
        model.plcPause();

        Assert.Equal(PlcModel.runStatusPaused, model.RunStatus);
        // While paused, the input change must not reach the bit; it stays on after two scan
        // periods.
        model.plcDigitalInputs[0].InputVal = false;
        await Task.Delay(PlcModel.scanPeriod * 2);
        Assert.True(model.plcWorkBits[3].BitValue);
    }

    [Fact]
    public void AnOnDelayTimerIsDoneAfterItsPresetInScans()
    {
        setInput(0, 0, "Digital Input", 1);
        model.plcTimers[0].PendingTimerValue = 3;
        model.plcTimers[0].PendingTimerType = "On";
        // setOutput commits the timer's pending preset of 3 and type On together with the output.
        setOutput(0, "Timer", 1, settings: model.plcTimers[0]);
        model.plcDigitalInputs[0].InputVal = true;

        // The time advances by one per scan: after 2 scans it is timing but 2 < 3, and the third
        // scan makes it done with CurrentTime 3.
        scan(2);
        Assert.True(model.plcTimers[0].TimerTiming);
        Assert.False(model.plcTimers[0].TimerDone);

        scan();
        Assert.True(model.plcTimers[0].TimerDone);
        Assert.Equal(3, model.plcTimers[0].CurrentTime);

        // Removing the enabling input resets the on-delay timer on the next scan.
        model.plcDigitalInputs[0].InputVal = false;
        scan();
        Assert.False(model.plcTimers[0].TimerDone);
    }

    [Fact]
    public void ACounterCountsRisingEdgesToDone()
    {
        setInput(0, 0, "Digital Input", 5);
        model.plcCounters[1].PendingCounterValue = 2;
        setOutput(0, "Counter", 2, settings: model.plcCounters[1]);
        // Rung 1 reads counter 2's done bit and sets digital output 8 (index 7).
        setInput(1, 0, "Counter Done", 2);
        setOutput(1, "Set Output", 8);
        DigitalInput pulse = model.plcDigitalInputs[4];

        pulse.InputVal = true;
        // Holding the input on for three scans counts only its rising edge, giving 1, not 3.
        scan(3);
        Assert.Equal(1, model.plcCounters[1].CurrentValue);
        Assert.True(model.plcCounters[1].CounterCounting);

        pulse.InputVal = false;
        scan();
        pulse.InputVal = true;
        // The second rising edge reaches the preset of 2; rung 1 runs later in the same scan, so
        // output 8 is already set.
        scan();
        Assert.Equal(2, model.plcCounters[1].CurrentValue);
        Assert.True(model.plcCounters[1].CounterDone);
        Assert.True(model.plcDigitalOutputs[7].OutputVal);
    }

    [Fact]
    public void AComparatorInputFollowsItsAdc()
    {
        model.plcComparators[0].PendingComparatorSource = "ADC 2";
        model.plcComparators[0].PendingComparatorValue = 500;
        // Comparator settings are committed directly because the comparator is used as an input,
        // which setInput does not commit.
        model.plcComparators[0].pushPendingChanges();
        PlcRungInput input = setInput(0, 0, "Comparator", 1, "Remote 3");
        setOutput(0, "Digital Output", 1, "Remote 3");
        // The input is on unit Remote 3, so ADC 2 is simulatedUnits[3].ADCInputs[1], and output 1
        // on that unit is its DigitalOutputs[0].
        PlcAnalogInput adc = model.simulatedUnits[3].ADCInputs[1];

        // 400 is below the threshold of 500, so the contact stays open; 600 closes it.
        adc.Value = 400;
        scan();
        Assert.False(input.IsEnergized);
        Assert.False(model.simulatedUnits[3].DigitalOutputs[0].OutputVal);

        adc.Value = 600;
        scan();
        Assert.True(input.IsEnergized);
        Assert.True(model.simulatedUnits[3].DigitalOutputs[0].OutputVal);
    }

    [Fact]
    public void AnAlarmTurnsOnAtTheClocksOnTime()
    {
        PlcAlarm alarm = model.plcAlarms[2];
        alarm.PendingDayOn = "Tuesday";
        alarm.PendingHourOn = "08";
        alarm.PendingMinuteOn = 30;
        alarm.PendingDayOff = "Any";
        alarm.PendingHourOff = "09";
        alarm.PendingMinuteOff = 0;
        alarm.pushPendingChanges();
        setInput(0, 0, "Alarm Enable", 3);
        setOutput(0, "Digital Output", 6);
        RealTimeClock clock = model.realTimeClock;
        clock.PendingDay = "Tuesday";
        clock.PendingHour = 8;
        clock.PendingMinute = 29;
        // The clock is set one minute before the alarm's Tuesday 08:30 on time; two scans are run
        // at each clock setting.
        clock.pushPendingChanges();

        scan(2);
        Assert.False(alarm.IsEnabled);

        // At 08:30 the alarm turns on and rung 0 passes it to digital output 6 (index 5).
        clock.PendingMinute = 30;
        clock.pushPendingChanges();
        scan(2);
        Assert.True(alarm.IsEnabled);
        Assert.True(model.plcDigitalOutputs[5].OutputVal);
    }

    [Fact]
    public void DebuggingStepsRungByRung()
    {
        setInput(1, 0, "Digital Input", 1);
        setOutput(1, "Digital Output", 1);
        // Rung 3 reads digital output 1, which rung 1 drives, so rung 3 only turns on after rung 1
        // has run.
        setInput(3, 0, "Digital Output", 1);
        setOutput(3, "Digital Output", 2);
        model.plcDigitalInputs[0].InputVal = true;

        model.plcDebug();
        Assert.Equal(PlcModel.runStatusDebugging, model.RunStatus);
        // Debugging starts on rung 1, the first rung in use, since rung 0 is unused.
        Assert.Equal(1, model.CurrentlyExecutedRung);

        // A step runs rung 1 and moves on to rung 3, skipping unused rung 2; rung 3 has not run
        // yet, so output 2 is still off.
        model.plcStep();
        Assert.Equal(3, model.CurrentlyExecutedRung);
        Assert.True(model.plcDigitalOutputs[0].OutputVal);
        Assert.False(model.plcDigitalOutputs[1].OutputVal);

        // Stepping rung 3 turns output 2 on and wraps back to rung 1.
        model.plcStep();
        Assert.Equal(1, model.CurrentlyExecutedRung);
        Assert.True(model.plcDigitalOutputs[1].OutputVal);

        model.plcDigitalInputs[0].InputVal = false;
        // Running rung 1 alone clears output 1, but output 2 keeps its value because rung 3 is not
        // re-run.
        model.executeRung(model.plcRungs[1]);
        Assert.False(model.plcDigitalOutputs[0].OutputVal);
        Assert.True(model.plcDigitalOutputs[1].OutputVal);
    }
}
