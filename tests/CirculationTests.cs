/*
 * Exercises the bleeding, circulation and secretion services against a SimulatorParameters store
 * owned by the test class. A typical test builds a service over that store, hooks its events,
 * calls Initialize, then drives setters and checks both the values written to the store and the
 * event arguments raised. Setters write only the values they are given, so parameters left out
 * stay absent from the store. Sites and flags that were never set are reported with defaults, such
 * as Normal pulses.
 */
using System;
using System.Collections.Generic;
using SimulatorApi;
using SimulatorService;
using SimulatorService.EventArgTypes;
using Xunit;
using static Zalrevel.ScenarioFileLib.Enumerations;

public class CirculationTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts with an empty store
    /// and no subscriptions from another test.
    /// </summary>
    private readonly SimulatorParameters parameters = new SimulatorParameters();

    [Fact]
    public void BleedingWritesOnlyGivenValuesAndReportsSnapshots()
    {
        var service = new BleedingService(parameters);
        BleedingEventArgs last = null;
        var factors = new List<long>();
        service.BleedingChanged += (sender, args) => last = args;
        service.BleedingRateFactorChanged += (sender, factor) => factors.Add(factor);
        // Handlers are attached before Initialize, so events raised by the setters below are
        // captured in last and factors.
        service.Initialize();

        // Only the lower port's flag and value and the two venous flags are passed, so the upper
        // port's enable flag and HasBleeding must stay out of the store, as the Contains checks
        // below show.
        service.SetBleedingValues(lowerPortEnabled: true, lowerPortValue: 40, lowerPortIsVenous: true, upperPortIsVenous: false);
        service.SetBleedingRateHardwareFactor(3);

        // The venous flags are stored as text: true becomes Venous and false becomes Arterial.
        Assert.Equal("Venous", parameters.ReadString(ParameterName.BleedingLowerPortBleedingType));
        Assert.Equal("Arterial", parameters.ReadString(ParameterName.BleedingUpperPortBleedingType));
        Assert.False(parameters.Contains(ParameterName.BleedingUpperPortEnabled));
        Assert.False(parameters.Contains(ParameterName.HasBleeding));
        // The BleedingChanged arguments carry the values just set, including the lower port's
        // value of 40.
        Assert.True(last.LowerPortEnabled && last.LowerPortIsVenous && !last.UpperPortIsVenous);
        Assert.Equal(40, last.LowerPortValue);
        // The hardware factor is raised once, unchanged, through BleedingRateFactorChanged.
        Assert.Equal(new long[] { 3 }, factors);
    }

    [Fact]
    public void ResetBloodVolumeTriggersOnlyAnExistingParameter()
    {
        var service = new BleedingService(parameters);
        int resets = 0;
        // The store has no ResetBloodVolume parameter yet when this trigger subscription is made.
        parameters.Subscribe(ParameterName.ResetBloodVolume, (s, e) => resets++, EventType.Trigger);

        // With the parameter absent, the reset reaches no subscriber.
        service.ResetBloodVolume();
        Assert.Equal(0, resets);

        // Writing false creates the parameter, and only then does the next reset reach the
        // subscriber.
        parameters.Write(ParameterName.ResetBloodVolume, false);
        service.ResetBloodVolume();
        // A trigger subscriber hears the write as well as the trigger.
        Assert.Equal(2, resets);
    }

    [Fact]
    public void PulsesAreSetPerSiteAndReportedWithTheLimitedSet()
    {
        var service = new CirculationService(parameters);
        PulseEventArgs plain = null, limited = null;
        var silence = new List<bool>();
        var rules = new List<bool>();
        // PulsesChanged hands over two snapshots: p for the sites set directly and l for the
        // limited set.
        service.PulsesChanged += (sender, p, l) => { plain = p; limited = l; };
        service.SilencePulsesUpdate += silence.Add;
        service.PulseRulesUpdate += rules.Add;
        service.Initialize();

        // The stored text is the enum name, and the sites not set still report Normal.
        service.SetPulseVariable(AllResponsesEnum.PulseLeftFoot, PulseEnum.Weak);
        Assert.Equal("Weak", parameters.ReadString(ParameterName.PulseLeftFoot));
        Assert.Equal(PulseEnum.Weak, plain.PulseLeftFoot);
        Assert.Equal(PulseEnum.Normal, plain.PulseRightFoot);

        // A direct store write to the limited parameter, in lower case, still raises PulsesChanged
        // and reads back as PulseEnum.None.
        parameters.Write(ParameterName.PulseNeckLimited, "none");
        Assert.Equal(PulseEnum.None, limited.getPulse(AllResponsesEnum.PulseNeck));

        // The asserts below pin the first argument to central, the third to femoral and the last
        // to umbilical; the left foot goes from Weak back to Normal, so SetAllPulses overwrites
        // the earlier single-site value.
        service.SetAllPulses(new PulseEventArgs(PulseEnum.Strong, PulseEnum.None, PulseEnum.Weak, PulseEnum.Normal,
            PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal,
            PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Strong));
        Assert.Equal(PulseEnum.Strong, plain.PulseCentral);
        Assert.Equal(PulseEnum.Weak, plain.PulseFemoral);
        Assert.Equal(PulseEnum.Strong, plain.PulseUmbilical);
        Assert.Equal(PulseEnum.Normal, plain.PulseLeftFoot);

        // Each toggle is reported exactly once, with the value given.
        service.SetSilencePulses(true);
        service.SetPulseRulesEnabled(true);
        Assert.Equal(new[] { true }, silence);
        Assert.Equal(new[] { true }, rules);
    }

    [Fact]
    public void NonPulseIdsAreRefused()
    {
        var service = new CirculationService(parameters);
        // HeadLimp belongs to AllResponsesEnum but is no pulse site, so both the setter and the
        // lookup on a default snapshot throw NotSupportedException.
        Assert.Throws<NotSupportedException>(() => service.SetPulseVariable(AllResponsesEnum.HeadLimp, PulseEnum.Weak));
        Assert.Throws<NotSupportedException>(() => PulseEventArgs.CreateDefaultPulseEventArgs().getPulse(AllResponsesEnum.HeadLimp));
    }

    [Fact]
    public void CapillaryRefillReportsFlagAndBothTimes()
    {
        var service = new CirculationService(parameters);
        CapillaryRefillTimeEventArgs last = null;
        service.CapillaryRefillChanged += (sender, args) => last = args;
        service.Initialize();

        // Each setter raises CapillaryRefillChanged with the whole state, so the arguments from
        // the last call still carry the flag and sternum time set earlier.
        service.SetCapillaryRefillTimeEnabled(true);
        service.SetCapillaryRefillTimeSternum(2.5);
        service.SetCapillaryRefillTimeLeftHand(4);

        Assert.True(last.IsEnabled);
        Assert.Equal(2.5, last.CapillaryRefillTimeSternum);
        Assert.Equal(4, last.CapillaryRefillTimeLeftHand);
    }

    [Fact]
    public void SecretionsWriteOnlyGivenValuesAndReportSweat()
    {
        var service = new SecretionService(parameters);
        SecretionsEventArgs last = null;
        service.SecretionsChanged += (sender, args) => last = args;
        service.Initialize();

        // The named arguments leave the eyes flag unset, so SecretionsEyes never reaches the
        // store.
        service.SetSecretionValues(mouthEnabled: true, urineFlowType: "Heavy", sweatAmount: 1);
        Assert.False(parameters.Contains(ParameterName.SecretionsEyes));
        // Sweat is enabled by a non-zero amount rather than by a flag of its own.
        Assert.True(last.SecretionMouthEnabled && last.SecretionSweatEnabled && !last.SecretionEyesEnabled);
        Assert.Equal("Heavy", last.UrineFlowType);

        // A second call that passes only the sweat amount turns sweat off but keeps mouth enabled,
        // so arguments that are not passed leave the stored state unchanged.
        service.SetSecretionValues(sweatAmount: 0);
        Assert.False(last.SecretionSweatEnabled);
        Assert.True(last.SecretionMouthEnabled);
    }
}
