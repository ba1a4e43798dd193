/*
 * Tests EyeService against a store owned by the test class. Commands write their parameters; after
 * Initialize, store writes are turned into typed events; shut-down eyes raise no blink or opening
 * events; TriggerEventsWithInitialState replays the stored state without Initialize. The sneeze
 * routine closes, opens and then restores the lids; the test waits for those writes by polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SimulatorApi;
using SimulatorService;
using Xunit;
using static SimulatorService.EyeService;
using static Zalrevel.ScenarioFileLib.Enumerations;

public class EyeTests
{
    private readonly SimulatorParameters parameters = new SimulatorParameters();
    /// <summary>
    /// Built in the constructor, which xUnit runs for each test, so each test gets a new service
    /// over its own store.
    /// </summary>
    private readonly EyeService service;

    public EyeTests()
    {
        service = new EyeService(parameters);
    }

    [Fact]
    public void CommandsWriteTheirParameters()
    {
        // Blink with a signal writes its code to SAPSBlinkEyeCommand; Blink without one writes
        // ResetOpenEyes.
        service.Blink(BlinkSignal.RIGHT);
        Assert.Equal(1, parameters.ReadInt(ParameterName.SAPSBlinkEyeCommand));
        service.Blink();
        Assert.True(parameters.Contains(ParameterName.ResetOpenEyes));

        // While the pupils are unlinked, sizing the right eye leaves the left parameter absent.
        service.SetPupilSize(Eye.RIGHT, PupilSizeOverride.BIG);
        Assert.False(parameters.Contains(ParameterName.DocOverridePupilSizeLeft));
        service.LinkPupils();
        // Once linked, one call writes the same size to both sides, and SMALL is stored as 1.
        service.SetPupilSize(Eye.RIGHT, PupilSizeOverride.SMALL);
        Assert.Equal(1, parameters.ReadInt(ParameterName.DocOverridePupilSizeLeft));
        Assert.Equal(1, parameters.ReadInt(ParameterName.DocOverridePupilSizeRight));
        service.UnlinkPupils();
        Assert.False(service.LinkedPupils);

        service.SetBlinkingFrequency(BlinkingFrequency.SEIZURE);
        Assert.Equal(4, parameters.ReadInt(ParameterName.OverrideBlinkingFrequenzy));
        // ONELEFT leaves the override at 4 and writes 0 to the blink command instead, while a
        // value outside the enum throws.
        service.SetBlinkingFrequency(BlinkingFrequency.ONELEFT);
        Assert.Equal(4, parameters.ReadInt(ParameterName.OverrideBlinkingFrequenzy));
        Assert.Equal(0, parameters.ReadInt(ParameterName.SAPSBlinkEyeCommand));
        Assert.Throws<ArgumentOutOfRangeException>(() => service.SetBlinkingFrequency((BlinkingFrequency)42));

        // EyelidStatus returns the status as lower-case text.
        service.SetLidStatus(EyelidStatusEnum.CLOSED);
        Assert.Equal("closed", service.EyelidStatus);
        service.SetLightSensitivity("+");
        Assert.Equal("+", parameters.ReadString(ParameterName.LightSensitivity));
        service.Reset();
        Assert.Equal(1, parameters.ReadInt(ParameterName.SAPSResetEyesCommand));
    }

    [Fact]
    public void StateChangesReachTheirEvents()
    {
        var events = new List<string>();
        service.ExaminationStarted += eye => events.Add("light " + eye);
        service.ExamimationStopped += () => events.Add("dark");
        service.Blinked += signal => events.Add("blink " + signal);
        service.BlinkingFrequencyChanged += f => events.Add("frequency " + f);
        service.LidStatusChanged += lids => events.Add("lids " + EyelidStatusEnumToString(lids));
        service.LightSensivityChanged += s => events.Add("sensitivity " + s);
        service.PupilSizeChanged += (eye, size) => events.Add("pupil " + eye + " " + size);
        service.PapillaeSpeedChanged += speed => events.Add("papillae " + speed);
        service.EyeOpened += (eye, open) => events.Add("open " + eye + " " + open);
        service.HalfWayOpened += half => events.Add("half " + half);
        service.PupilsLinked += () => events.Add("linked");
        service.PupilsUnlinked += () => events.Add("unlinked");
        service.ShutdownChanged += down => events.Add("shutdown " + down);
        // The handlers are attached before Initialize so that the store writes below reach them.
        service.Initialize();

        // A light value of 2 starts an examination of the right eye, and 0 stops it.
        parameters.Write(ParameterName.LightInEyes, 2);
        parameters.Write(ParameterName.LightInEyes, 0);
        // A local blink code of 2 is reported as BOTH_EYES, and a blinking rate of 9 as NORMAL.
        parameters.Write(ParameterName.SAPSBlinkEyeCommandLocal, 2);
        parameters.Write(ParameterName.BlinkingFrequenzy, 9);
        // The upper-case CLOSED is accepted and reported as closed, and +++ is reported as Brisk.
        parameters.Write(ParameterName.EyelidStatus, "CLOSED");
        parameters.Write(ParameterName.LightSensitivity, "+++");
        parameters.Write(ParameterName.CurrentPupilSizeLeftDoc, 6);
        // These two writes give three papillae events, Normal, Slow and None, in that order.
        parameters.Write(ParameterName.ReducedPapillaeSpeedMode, 1);
        parameters.Write(ParameterName.NoPupilResponseRightEye, true);
        parameters.Write(ParameterName.OpenEyesLeft, 1);
        parameters.Write(ParameterName.HalfWayOpen, 1);
        // Writing 1 and then 0 raises PupilsLinked and then PupilsUnlinked; no shutdown event
        // appears because EyesShutdown is never written.
        parameters.Write(ParameterName.SAPSLinkedPupils, 1);
        parameters.Write(ParameterName.SAPSLinkedPupils, 0);

        Assert.Equal(new[] {
            "light RIGHT", "dark", "blink BOTH_EYES", "frequency NORMAL", "lids closed", "sensitivity Brisk",
            "pupil LEFT BIG", "papillae Normal", "papillae Slow", "papillae None", "open LEFT True", "half True",
            "linked", "unlinked" }, events);
        // LatestBlinkSignal keeps the last blink signal reported.
        Assert.Equal(BlinkSignal.BOTH_EYES, service.LatestBlinkSignal);
        Assert.Equal(EyelidStatusEnum.Closed, service.LidStatus);
    }

    [Fact]
    public void ShutDownEyesNeitherBlinkNorOpen()
    {
        // Shutdown is stored before Initialize, which reports it once as True.
        parameters.Write(ParameterName.EyesShutdown, 1);
        var events = new List<string>();
        service.ShutdownChanged += down => events.Add("shutdown " + down);
        service.Blinked += signal => events.Add("blink " + signal);
        service.EyeOpened += (eye, open) => events.Add("open " + eye);
        service.BlinkingFrequencyChanged += f => events.Add("frequency " + f);
        service.Initialize();

        // While the eyes are shut down, neither write raises Blinked or EyeOpened, and no
        // frequency event appears.
        parameters.Write(ParameterName.SAPSBlinkEyeCommand, 0);
        parameters.Write(ParameterName.OpenEyesRight, 1);

        Assert.Equal(new[] { "shutdown True" }, events);
        // The written code 0 is still kept as LEFT, though no Blinked event was raised.
        Assert.Equal(BlinkSignal.LEFT, service.LatestBlinkSignal);
    }

    [Fact]
    public void InitialStateIsPushedToListeners()
    {
        // Only some values are stored, and Initialize is never called before the replay.
        parameters.Write(ParameterName.EyelidStatus, "opened");
        parameters.Write(ParameterName.BlinkingFrequenzy, 3);
        parameters.Write(ParameterName.CurrentPupilSizeRightDoc, 4);
        parameters.Write(ParameterName.OpenEyesRight, 1);
        var events = new List<string>();
        service.LidStatusChanged += lids => events.Add("lids " + EyelidStatusEnumToString(lids));
        service.LightSensivityChanged += s => events.Add("sensitivity " + s);
        service.BlinkingFrequencyChanged += f => events.Add("frequency " + f);
        service.PupilSizeChanged += (eye, size) => events.Add("pupil " + eye + " " + size);
        service.EyeOpened += (eye, open) => events.Add("open " + eye + " " + open);

        // The replay also reports values that were never stored: the left pupil as SMALL and the
        // left eye as not open, while rate 3 maps to FREQUENTLY and right pupil size 4 to MEDIUM.
        service.TriggerEventsWithInitialState();

        // Light sensitivity is absent, so it is not refreshed.
        Assert.Equal(new[] { "lids opened", "frequency FREQUENTLY", "pupil LEFT SMALL", "pupil RIGHT MEDIUM",
            "open LEFT False", "open RIGHT True" }, events);
    }

    [Fact]
    public void SneezeClosesOpensAndRestoresTheLids()
    {
        // half is the status the sneeze routine must restore at the end.
        parameters.Write(ParameterName.EyelidStatus, "half");
        var lids = new List<string>();
        parameters.Subscribe(ParameterName.EyelidStatus, (s, e) => lids.Add(parameters.ReadString(ParameterName.EyelidStatus)));

        // The lid writes can arrive after the call returns, so the loop polls up to 100 times at
        // 50 ms, about five seconds, and stops once three writes are seen.
        service.CloseEyesOnSneeze_EasterEgg();

        for (int i = 0; i < 100 && lids.Count < 3; i++)
            Thread.Sleep(50);
        Assert.Equal(new[] { "closed", "opened", "half" }, lids);
    }
}
