/*
 * xUnit tests for AirwayService. Each test runs on its own SimulatorParameters store and writes to
 * it directly, the way the simulator would, while listeners collect the service's events into
 * lists that are then compared with expected sequences. Most tests attach listeners first, then
 * call Subscribe or SetupParameters, then write parameters or set service properties, so the
 * expected lists depend on that order. The manikin comes from the shared SessionManager, which the
 * constructor resets. One test pumps Windows Forms messages so a timer can tick, and the last
 * reads the session's events.log from the server folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NetClientLib;
using SimulatorApi;
using SimulatorService;
using Xunit;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static SimulatorService.AirwayService;

public class AirwayTests
{
    /// <summary>
    /// A private store rather than the shared SimulatorApi.Parameters; xUnit builds a new class
    /// instance for each test, so no values or subscriptions carry over from one test to the next.
    /// </summary>
    private readonly SimulatorParameters parameters = new SimulatorParameters();
    private readonly AirwayService service;

    public AirwayTests()
    {
        // SessionManager.get() returns one shared instance and some tests switch it to
        // ManikinNumber28, so every test starts by setting SimMan3G again.
        SessionManager.get().ManikinType = ManikinNameEnum.SimMan3G;
        service = new AirwayService(parameters);
    }

    /// <summary>
    /// Pumps the Windows Forms messages, so that the timer ticks, until done or the time is over.
    /// </summary>
    private static void Pump(double seconds, Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // DoEvents delivers pending messages, timer ticks included, on this thread, and the short
        // sleep keeps the loop from spinning. Running out of time returns quietly and leaves the
        // check to the caller's asserts.
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void AirwayIssuesAreWrittenAndReportedWhole()
    {
        var issues = new List<AirwayIssueArgs>();
        var stoma = new List<int>();
        service.AirwayIssueChange += issues.Add;
        service.StomaChanged += stoma.Add;
        service.Subscribe();

        // The arguments map, in order, to pneumoLeft, pneumoRight, laryngospasm, pharyngeal,
        // tongueEdema, cervical, trismus, fbao, airflowBlocked and stoma, as the tuple below
        // checks.
        service.ManikinAirwayIssueChange(new AirwayIssueArgs("Left", "Right", 10, true, 20, true, true, true, true, 30));

        // Each of the ten writes is a change, the air flow included.
        Assert.Equal(10, issues.Count);
        // Only the last report is expected to carry all ten values.
        AirwayIssueArgs last = issues[9];
        Assert.Equal(("Left", "Right", 10, true, 20, true, true, true, true, 30),
            (last.pneumoLeft, last.pneumoRight, last.laryngospasm, last.pharyngeal, last.tongueEdema,
             last.cervical, last.trismus, last.fbao, last.airflowBlocked, last.stoma));
        // The stoma listener hears its own value once, not once per write.
        Assert.Equal(new[] { 30 }, stoma);
    }

    [Fact]
    public void SetupWithoutAnAirFlowListenerPushesTheOtherValues()
    {
        // Written before SetupParameters so that setup finds stored values; AirFlowBlocked stays
        // absent.
        parameters.Write(ParameterName.LungRecruitmentBool, true);
        parameters.Write(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase2, 7);
        var flags = new List<bool>();
        var phase2 = new List<int>();
        service.LungRecruitmentFlagChange += flags.Add;
        service.LungRecruitment2Change += phase2.Add;

        service.SetupParameters();

        // Each listener hears its stored value exactly once, from setup alone.
        Assert.Equal(new[] { true }, flags);
        Assert.Equal(new[] { 7 }, phase2);
    }

    [Fact]
    public void SetupReportsTheStoredAirFlowAndIssues()
    {
        parameters.Write(ParameterName.AirFlowBlocked, true);
        parameters.Write(ParameterName.AirwayTongueEdemaPercent, 40);
        var blocked = new List<bool>();
        AirwayIssueArgs issue = null;
        service.AirFlowBlockedChanged += blocked.Add;
        service.AirwayIssueChange += args => issue = args;

        service.SetupParameters();

        // AirFlowBlocked is reported both on its own event and inside the issue report.
        Assert.Equal(new[] { true }, blocked);
        Assert.True(issue.airflowBlocked);
        Assert.Equal(40, issue.tongueEdema);
    }

    [Fact]
    public void SetupWhileVentilatedReportsItAndTakesTheManikinFromTheSession()
    {
        // 10 is above the threshold of manikin 28 only.
        SessionManager.get().ManikinType = ManikinNameEnum.ManikinNumber28;
        parameters.Write(ParameterName.VlungLeft, 10);
        var running = new List<bool>();
        var flags = new List<bool>();
        service.BagMaskVentilationRunningChange += running.Add;
        service.LungRecruitmentFlagChange += flags.Add;

        service.SetupParameters();

        Assert.Equal(new[] { true }, running);
        // LungRecruitmentBool is never written here, and an absent parameter reads as false in
        // SimulatorParameters, so the flag reported is false.
        Assert.Equal(new[] { false }, flags);
    }

    [Fact]
    public void LungSettingsAreWrittenAndReported()
    {
        var events = new List<string>();
        service.LungRecruitmentChange += v => events.Add("phase1 " + v);
        service.LungRecruitment2Change += v => events.Add("phase2 " + v);
        service.LungRecruitmentFlagChange += v => events.Add("flag " + v);
        service.ResistanceComplianceChange += (c, l, r) => events.Add($"compliance {c} {l} {r}");
        service.ObstructionResistanceChange += (o, r) => events.Add($"obstruction {o} {r}");
        service.Subscribe();

        service.LungRecruitmentParam = 3;
        service.LungRecruitmentParam2 = 4;
        service.LungRecruitmentFlag = true;
        service.ComplianceParam = 50;
        service.ResistanceRightParam = 20;
        parameters.Write(ParameterName.AirwayObstructionUpper, 0.5);
        service.UpdateServiceFromCapabilities(new List<int> { 5, 20, 50 }, new List<int> { 10, 20, 30 });

        // The compliance event carries compliance, left and right resistance: ComplianceParam
        // gives 50 0 0, then ResistanceRightParam fills the third place with 20. The obstruction
        // written directly reports 0.5 with a resistance of 0, and UpdateServiceFromCapabilities
        // ends by reporting the compliance trio again.
        Assert.Equal(new[] { "phase1 3", "phase2 4", "flag True", "compliance 50 0 0", "compliance 50 0 20",
            "obstruction 0.5 0", "compliance 50 0 20" }, events);
    }

    [Fact]
    public void ConvertersMapValuesAndIndices()
    {
        service.UpdateServiceFromCapabilities(new List<int> { 5, 20, 50 }, new List<int> { 10, 20, 30 });
        // Compliance indices run over the second list reversed, so 1 is 30, 2 is 20 and 3 is 10.
        // Here 15 gives 2, the index of 20; 5, below the list, gives 3; and 40, above it, gives 1.
        Assert.Equal(new[] { 2, 3, 1 }, new[] { 15, 5, 40 }.Select(service.complianceValueToIndexConverter));
        // Indices outside 1 to 3, such as 0 and 4, give 0.
        Assert.Equal(new[] { 30, 10, 0, 0 }, new[] { 1, 3, 0, 4 }.Select(service.complianceIndexToValueConverter));
        // Resistance indices follow the first list in order, so 1 is 5, 2 is 20 and 3 is 50. Here
        // 30 gives 2, the index of 20; -100 gives 1; and 1000 gives 3.
        Assert.Equal(new[] { 2, 1, 3 }, new[] { 30, -100, 1000 }.Select(service.resistanceValueToIndexConverter));
        Assert.Equal(new[] { 5, 50, 0 }, new[] { 1, 3, 4 }.Select(service.resistanceIndexToValueConverter));

        service.UpdateServiceFromCapabilities(new List<int>(), new List<int> { 25 });
        // The single compliance value is index 1, and the empty resistance list still gives index
        // 1.
        Assert.Equal(25, service.complianceIndexToValueConverter(1));
        Assert.Equal(1, service.resistanceValueToIndexConverter(30));

        parameters.Write(ParameterName.AirwayObstructionNoLimit, 10);
        parameters.Write(ParameterName.AirwayObstructionSevereLimit, 50);
        parameters.Write(ParameterName.AirwayObstructionMaximalLimit, 90);
        // With limits 10, 50 and 90: 5 is below the first and gives 1. A value at a limit falls
        // into the band above it, so 10 gives 2, 60 gives 3 and 90 gives 4.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 5.0, 10, 60, 90 }.Select(service.obstructionConverter));
    }

    [Fact]
    public void BreathAnimationStepsFollowVolumeDirectionAndManikin()
    {
        var steps = new List<int>();
        service.BreathAnimationStepChange += steps.Add;

        // With neither direction parameter written, the step is 0.
        Assert.Equal(0, service.breathAnimationStepConverter(100, 50, false));
        parameters.Write(ParameterName.BreathingDirection, "inhaling");
        parameters.Write(ParameterName.BagMaskVentilationDirection, "exhaling");
        Assert.Equal(6, service.breathAnimationStepConverter(100, 50, false));
        Assert.Equal(15, service.breathAnimationStepConverter(1000, 0, false));
        Assert.Equal(45, service.breathAnimationStepConverter(0, 100, true));
        // The further inhalation decides the direction; a tie goes to the bag.
        Assert.Equal(9, service.breathAnimationCombinedStepConverter(100, 40, 0, 0));
        Assert.Equal(42, service.breathAnimationCombinedStepConverter(56, 0, 72, 0));
        Assert.Equal(50, service.breathAnimationCombinedStepConverter(0, 0, 10, 0));

        SessionManager.get().ManikinType = ManikinNameEnum.ManikinNumber28;
        service.SetupParameters();
        // The same input gave 50 for SimMan3G. After the session switches to ManikinNumber28 and
        // SetupParameters runs, it gives 35.
        Assert.Equal(35, service.breathAnimationCombinedStepConverter(0, 0, 10, 0));

        // Drops whatever setup reported, so only the step from the volume write is checked.
        steps.Clear();
        parameters.Write(ParameterName.SAPSSpontaneousBreathVolumeRightLung, 100);
        Assert.Equal(new[] { 9 }, steps);
    }

    [Fact]
    public void BagMaskVentilationStopsOnlyAfterTheTimer()
    {
        var running = new List<bool>();
        service.BagMaskVentilationRunningChange += running.Add;
        service.SetupParameters();

        // Bit 0 of ExternalLungMode holds the change back.
        parameters.Write(ParameterName.ExternalLungMode, 1);
        // Mode 1 has bit 0 set, so this rise is not reported.
        parameters.Write(ParameterName.VlungRight, 100);
        Assert.Empty(running);

        parameters.Write(ParameterName.ExternalLungMode, 2);
        // 120 differs from the stored 100, so SimulatorParameters counts the write as a change;
        // writing 100 again would reach only trigger subscribers.
        parameters.Write(ParameterName.VlungRight, 120);
        parameters.Write(ParameterName.VlungRight, 0);
        // The fall to 0 right after the rise is not reported yet.
        Assert.Equal(new[] { true }, running);
        // Pumps for up to three seconds so the timer can tick and report the stop.
        Pump(3, () => running.Count == 2);
        Assert.Equal(new[] { true, false }, running);

        // Once the second has passed, a fall is reported at once.
        parameters.Write(ParameterName.VlungLeft, 100);
        // Waits the full 1.5 seconds, more than the one second, while still delivering messages.
        Pump(1.5, () => false);
        parameters.Write(ParameterName.VlungLeft, 0);
        // No pumping is needed here: the second rise and fall are both reported at once.
        Assert.Equal(new[] { true, false, true, false }, running);
    }

    [Fact]
    public void RespRateStampsMoveOnCrossingForty()
    {
        var rates = new List<double>();
        service.RespRateChange += rates.Add;
        service.Subscribe();
        DateTime created = service.LastHighRespRateTime;
        // Each sleep makes the next stamp strictly later even with the coarse resolution of
        // DateTime.Now.
        Thread.Sleep(20);

        parameters.Write(ParameterName.RespRate, 50.0);
        DateTime high = service.LastHighRespRateTime;
        Assert.True(high > created);
        Thread.Sleep(20);
        parameters.Write(ParameterName.RespRate, 40.0);
        // 40 counts as low, so the fall from 50 moves the low stamp.
        DateTime low = service.LastLowRespRateTime;
        Assert.True(low > high);
        Thread.Sleep(20);
        parameters.Write(ParameterName.RespRate, 30.0);
        // 30 is already below the line, so the low stamp stays.
        Assert.Equal(low, service.LastLowRespRateTime);
        Assert.Equal(new[] { 50.0, 40, 30 }, rates);

        service.RespRateParam = 20;
        // Setting RespRateParam writes OverrideRespRate, while reading it still returns RespRate,
        // which holds 30.
        Assert.Equal(20, parameters.ReadDouble(ParameterName.OverrideRespRate));
        Assert.Equal(30, service.RespRateParam);
    }

    [Fact]
    public void InstructorTriggersFireOnlyWhereTheParameterExists()
    {
        var fired = new List<string>();
        service.CantVentilateDocFired += () => fired.Add("ventilate");
        service.CantIntubateDocFired += () => fired.Add("intubate");
        service.PneumothoraxWithResistanceDocFired += () => fired.Add("both");
        service.PneumothoraxWithResistanceLeftDocFired += () => fired.Add("left");
        service.PneumothoraxWithResistanceRightDocFired += () => fired.Add("right");
        service.ResetAllDocFired += () => fired.Add("reset");
        service.presetChangedEvent += preset => fired.Add(preset.ToString());
        service.PrepareForNewSessionChangedEvent += () => fired.Add("new session");
        service.Subscribe();
        Action fireAll = () =>
        {
            service.triggerCantVentilate();
            service.triggerCantIntubate();
            service.triggerPneumothoraxWithResistance();
            service.triggerPneumothoraxWithResistanceLeft();
            service.triggerPneumothoraxWithResistanceRight();
            service.triggerResetAll();
        };

        fireAll();
        // None of the trigger parameters exist yet, so nothing fires.
        Assert.Empty(fired);

        foreach (var name in new[] { ParameterName.CantVentilate, ParameterName.CantIntubate, ParameterName.ResetAll,
            ParameterName.BilateralTensionPneumothorax, ParameterName.LeftSidedTensionPneumothorax,
            ParameterName.RightSidedTensionPneumothorax })
            parameters.Write(name, false);
        // Drops anything heard while the parameters were created, so only what follows is
        // compared.
        fired.Clear();
        fireAll();
        // Preset value 2 is expected to be reported as CannotIntubate.
        parameters.Write(ParameterName.SAPSPresetSelection, 2);
        parameters.Write(ParameterName.ScenarioStarted, true);
        // The two writes, true then false, are expected to give a single "new session".
        parameters.Write(ParameterName.ScenarioStarted, false);

        Assert.Equal(new[] { "ventilate", "intubate", "both", "left", "right", "reset", "CannotIntubate", "new session" }, fired);
    }

    [Fact]
    public void AirwayPresetsDependOnTheManikinsFeatures()
    {
        var presets = (AirwayPresetEnum[])Enum.GetValues(typeof(AirwayPresetEnum));
        Assert.All(presets, preset => Assert.True(IsAirwayPresetSupported(preset, ManikinNameEnum.SimMan3G)));
        // Seven presets in enum order; on ManikinNumber28 only the first two and the last are
        // supported.
        Assert.Equal(new[] { true, true, false, false, false, false, true },
            Array.ConvertAll(presets, preset => IsAirwayPresetSupported(preset, ManikinNameEnum.ManikinNumber28)));
    }

    [Fact]
    public void StomachTongueAndBreathingPatternAreSetAndReported()
    {
        var events = new List<string>();
        service.stomachDistentionEnabledChangedEvent += v => events.Add("enabled " + v);
        service.stomachDistentionFillAirEvent += () => events.Add("fill");
        service.stomachDistentionReleaseAirEvent += () => events.Add("release");
        service.tongueFallbackChangedEvent += v => events.Add("tongue " + v);
        service.BreathingPatternChange += () => events.Add("pattern");
        service.ChestRiseChange += () => events.Add("chest");
        service.CO2ExhalationChange += v => events.Add("co2 " + v);
        service.StomachDistentionChange += v => events.Add("distention " + v);
        service.StomachInflationDetectedChange += v => events.Add("inflation " + v);
        service.RightStemIntubationDetectedChange += v => events.Add("right stem " + v);

        // Absent parameters drop the writes.
        service.EnableStomachDistention = true;
        service.BreathingPattern = "Kussmaul";
        Assert.False(service.EnableStomachDistention);
        Assert.Equal("", service.BreathingPattern);

        // Creates the parameters, so the writes below are kept.
        parameters.Write(ParameterName.StomachDistentionEnabled, false);
        parameters.Write(ParameterName.StomachDistentionInflate, false);
        parameters.Write(ParameterName.StomachDistentionReleaseAir, false);
        parameters.Write(ParameterName.BreathingPattern, "");
        service.Subscribe();

        service.StomachFillAir();
        service.StomachReleaseAir();
        service.setAirwayClosed(true);
        service.BreathingPattern = "Kussmaul";
        service.ChestRise = "Left";
        service.CO2ExhalationParam = true;
        parameters.Write(ParameterName.AirwayStomachDecompression, 0.5);
        parameters.Write(ParameterName.StomachInflationMain, true);
        parameters.Write(ParameterName.IntubationMistakeBool, true);

        // No "chest" is expected: unlike the parameters created above, ChestRise was never written
        // before being set.
        Assert.Equal(new[] { "enabled True", "fill", "release", "tongue True", "pattern", "co2 True",
            "distention 0.5", "inflation True", "right stem True" }, events);
        Assert.True(service.EnableStomachDistention);
        Assert.Equal("Kussmaul", service.BreathingPattern);
    }

    [Fact]
    public void TubeInsertionIsLoggedOnTheServer()
    {
        using (var folder = new ServerFolder())
        {
            // Inserting with the tracheostomy flag adds "Tracheostomy tube" as a value, without
            // the flag no value is added, and clearing the checkbox logs an extubation.
            service.OnInsertTubeCheckboxChange(true, true);
            service.OnInsertTubeCheckboxChange(true, false);
            service.OnInsertTubeCheckboxChange(false, true);

            // Each log line is the event id followed by its values, joined with ';'.
            Assert.Equal(new[] {
                "Zalrevel.Event.Insert advanced airway;Tracheostomy tube",
                "Zalrevel.Event.Insert advanced airway",
                "Zalrevel.Event.Extubate" }, File.ReadAllLines(Path.Combine(folder.Server, "Session", "events.log")));
        }
    }
}
