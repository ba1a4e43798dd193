/*
 * Checks the convulsion service. Its setters write to the store but raise no events before
 * Initialize, and its getters read the store only after Initialize. Stored text that names no
 * known enum reads as a default. An eye seizure closes the eyelids and changes the blinking rate
 * in the store shared with EyeService, and restores both when it ends. Static capability queries
 * answer for each manikin type.
 */
using System.Collections.Generic;
using System.Linq;
using SimulatorApi;
using SimulatorService;
using Xunit;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

public class ConvulsionTests
{
    private readonly SimulatorParameters parameters = new SimulatorParameters();

    [Fact]
    public void ConvulsionStateIsSetReadAndReported()
    {
        var service = new ConvulsionService(parameters);
        var types = new List<ConvulsionTypeEnum>();
        var torso = new List<int>();
        var tone = new List<MuscleToneTypeEnum>();
        var limp = new List<bool>();
        var headSeizure = new List<bool>();
        var intensity = new List<int>();
        service.ConvulsionTypeChanged += types.Add;
        service.TorsoMotionPercentChanged += torso.Add;
        service.MuscleToneTypeChanged += tone.Add;
        service.IsHeadLimpActiveChanged += limp.Add;
        service.IsHeadSeizureActiveChanged += headSeizure.Add;
        service.SeizureIntensityPercentChanged += intensity.Add;

        // Called before Initialize, these setters raise no events and the getters below still
        // return defaults; the values were stored all the same, since the later replay reports
        // them.
        service.SetConvulsionType(ConvulsionTypeEnum.Tonic);
        service.SetTorsoMotionPercent(50);
        service.SetMuscleToneType(MuscleToneTypeEnum.Rigid);
        service.SetIsHeadLimpActive(true);
        service.SetIsHeadSeizureActive(true);
        service.SetSeizureIntensityPercent(70);
        // Before Initialize the defaults are read, not the store.
        Assert.Equal(ConvulsionTypeEnum.None, service.ConvulsionType);
        Assert.Equal(0, service.TorsoMotionPercent);
        Assert.Equal(MuscleToneTypeEnum.Normal, service.MuscleToneType);
        Assert.False(service.IsHeadLimpActive || service.IsHeadSeizureActive);
        Assert.Equal(0, service.SeizureIntensityPercent);

        // The replay reports each stored value once, and the torso setter called after Initialize
        // adds 100, which gives the torso list 50 and then 100.
        service.Initialize();
        service.TriggerEventsWithInitialState();
        service.SetTorsoMotionPercent(100);

        Assert.Equal(new List<ConvulsionTypeEnum> { ConvulsionTypeEnum.Tonic }, types);
        Assert.Equal(new[] { 50, 100 }, torso);
        Assert.Equal(new List<MuscleToneTypeEnum> { MuscleToneTypeEnum.Rigid }, tone);
        Assert.Equal(new[] { true }, limp);
        Assert.Equal(new[] { true }, headSeizure);
        Assert.Equal(new[] { 70 }, intensity);
    }

    [Fact]
    public void UnknownStoredTextReadsAsNoneAndNormal()
    {
        var service = new ConvulsionService(parameters);
        service.Initialize();
        // Neither stored text parses to its enum, so the getters fall back to None and Normal.
        parameters.Write(ParameterName.ConvulsionsType, "Myoclonic");
        parameters.Write(ParameterName.MuscleToneType, "");
        Assert.Equal(ConvulsionTypeEnum.None, service.ConvulsionType);
        Assert.Equal(MuscleToneTypeEnum.Normal, service.MuscleToneType);
    }

    [Fact]
    public void EyeSeizureClosesTheLidsAndRestoresThem()
    {
        var service = new ConvulsionService(parameters);
        var eyes = new EyeService(parameters);
        var active = new List<bool>();
        service.IsEyeSeizureActiveChanged += active.Add;
        // Open lids and a rate of 1 are stored first, so the end of the seizure has values to
        // restore.
        eyes.SetLidStatus(EyelidStatusEnum.OPENED);
        parameters.Write(ParameterName.BlinkingFrequenzy, 1);
        service.Initialize();

        // Turning the seizure on writes closed lids and a rate of 4 into the store.
        service.SetIsEyeSeizureActive(true);
        Assert.True(service.IsEyeSeizureActive);
        Assert.Equal("closed", parameters.ReadString(ParameterName.EyelidStatus));
        Assert.Equal(4, parameters.ReadInt(ParameterName.BlinkingFrequenzy));

        // Turning it off writes back the opened status and the rate of 1 that were stored before.
        service.SetIsEyeSeizureActive(false);
        Assert.False(service.IsEyeSeizureActive);
        Assert.Equal("opened", parameters.ReadString(ParameterName.EyelidStatus));
        Assert.Equal(1, parameters.ReadInt(ParameterName.BlinkingFrequenzy));
        // The flag is reported four times for two setter calls, and only the second entry is true.
        Assert.Equal(new[] { false, true, false, false }, active);

        // Lids closed by the eye service, with rate 4, count too.
        eyes.SetLidStatus(EyelidStatusEnum.CLOSED);
        parameters.Write(ParameterName.BlinkingFrequenzy, 4);
        // No convulsion setter ran here, yet the getter reports true, so it is worked out from the
        // stored lid status and rate.
        Assert.True(service.IsEyeSeizureActive);
    }

    [Fact]
    public void CapabilitiesAreAnsweredPerManikin()
    {
        // full has every convulsion capability queried here and little has none, so each query is
        // checked for both.
        var full = ManikinNameEnum.SimMan3G;
        var little = ManikinNameEnum.ManikinNumber28;

        // "Myoclonic" is listed by the data but is no ConvulsionTypeEnum.
        Assert.Equal(new[] { "None", "Tonic", "Clonic" }, ConvulsionService.GetSupportedConvulsionTypes(full).Select(t => t.Key));
        Assert.Empty(ConvulsionService.GetSupportedConvulsionTypes(little));
        // The torso options are compared only by their values, 0, 50 and 100.
        Assert.Equal(new[] { 0, 50, 100 }, ConvulsionService.GetSupportedTorsoMotionValues(full).Select(t => t.Value));
        Assert.Empty(ConvulsionService.GetSupportedTorsoMotionValues(little));
        Assert.Equal(new List<MuscleToneTypeEnum> { MuscleToneTypeEnum.Normal, MuscleToneTypeEnum.Rigid, MuscleToneTypeEnum.Limp },
            ConvulsionService.GetSupportedMuscleToneTypes(full).Select(t => t.Value));
        Assert.True(ConvulsionService.GetIsSeizureIntensityAvailable(full));
        Assert.False(ConvulsionService.GetIsSeizureIntensityAvailable(little));
        Assert.True(ConvulsionService.GetIsLimpHeadAvailable(full));
        Assert.False(ConvulsionService.GetIsLimpHeadAvailable(little));
        Assert.True(ConvulsionService.GetIsHeadSeizureAvailable(full));
        Assert.False(ConvulsionService.GetIsHeadSeizureAvailable(little));
        Assert.True(ConvulsionService.GetIsEyeSeizureAvailable(full));
        // The little manikin blinks severely but cannot close its lids.
        Assert.False(ConvulsionService.GetIsEyeSeizureAvailable(little));
        // The intensity range comes back as a tuple of minimum and maximum.
        Assert.Equal((0, 100), ConvulsionService.GetSeizureIntensityRange(full));
    }
}
