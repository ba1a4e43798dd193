/*
 * Exercises SoundService against a real SimulatorParameters store. Each test drives the service
 * through its public calls, or by writing parameters directly, and then checks the resulting
 * values, parameter writes and events. The constructor sets the session's manikin type before
 * building the shared service. Writes subscribes to one parameter and records the value read back
 * after each change, so an expected list shows writes and clears in order. Tests that need files
 * work inside a ServerFolder, which is disposed when its using block ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetClientLib;
using SimulatorApi;
using SimulatorService;
using SimulatorService.Sound;
using Xunit;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

public class SoundTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with its own store and
    /// service.
    /// </summary>
    private readonly SimulatorParameters parameters = new SimulatorParameters();
    private readonly SoundService service;

    public SoundTests()
    {
        // Set before the service is built. The mute test later changes it to show that a service
        // given no manikin follows the session's manikin.
        SessionManager.get().ManikinType = ManikinNameEnum.SimMan3G;
        service = new SoundService(parameters);
    }

    private List<string> Writes(ParameterName name)
    {
        var written = new List<string>();
        // The handler reads the stored value instead of using args, so each entry is the value
        // present when the notification fired.
        parameters.Subscribe(name, (sender, args) => written.Add(parameters.ReadString(name)));
        return written;
    }

    [Fact]
    public void ServerSoundsArePlayedReplayedAndPaused()
    {
        var infos = new List<VocalSoundInfo>();
        service.VocalSoundChanged += infos.Add;
        service.Initialize();
        // Subscribed after Initialize, so any write Initialize makes to VocalPlay is not recorded.
        var plays = Writes(ParameterName.VocalPlay);

        service.PlayPauseMedia("{Server};cough.wav", true, file => true);
        // Playing the same server file again clears VocalPlay with an empty string and writes it
        // again, which gives three entries.
        service.PlayPauseMedia("{Server};cough.wav", true, file => true);
        Assert.Equal(new[] { "{Server};cough.wav", "", "{Server};cough.wav" }, plays);
        Assert.Equal(100, parameters.ReadInt(ParameterName.VocalVolumePercent));
        // The match ignores case in the file name: COUGH matches cough.
        Assert.True(service.IsSameAsCurrentVocal("{Server};COUGH.wav"));
        Assert.False(service.IsSameAsCurrentVocal("{Server};sneeze.wav"));

        // With player status 1, the same call sets VocalPause instead of playing. With status 2,
        // it clears VocalPause. Neither call adds to plays, which stays at three.
        parameters.Write(ParameterName.VocalPlayerStatus, 1);
        service.PlayPauseMedia("{Server};cough.wav", true, file => true);
        Assert.True(parameters.ReadBool(ParameterName.VocalPause));
        parameters.Write(ParameterName.VocalPlayerStatus, 2);
        service.PlayPauseMedia("{Server};cough.wav", true, file => true);
        Assert.False(parameters.ReadBool(ParameterName.VocalPause));
        Assert.Equal(3, plays.Count);
        Assert.Equal(PlayerStatus.Pause, infos.Last().Status);
        Assert.Equal("{Server};cough.wav", infos.Last().VocalFile);

        // The first toggle sets repeat to -1, and the second brings the reported Repeat back to 1.
        service.ToggleVocalRepeat();
        Assert.Equal(-1, service.VocalRepeat);
        service.ToggleVocalRepeat();
        Assert.Equal(1, infos.Last().Repeat);
    }

    [Fact]
    public void LocalSoundsAreUploadedThenPlayed()
    {
        using (var folder = new ServerFolder())
        {
            string file = folder.Write(Path.Combine(folder.Vocal, "adult"), "moan.wav");
            // When the callback returns false for the local file, no VocalPlay parameter is
            // created and no scenario sound file is listed.
            service.PlayPauseMedia(file, true, path => false);
            Assert.False(parameters.Contains(ParameterName.VocalPlay));
            Assert.Empty(service.ListScenarioSoundFiles());

            // The stored repeat of 3 is not kept. After the local play, VocalRepeat reads 1 and
            // VocalRepeatInterval reads 1.
            parameters.Write(ParameterName.VocalRepeat, 3);
            service.PlayPauseMedia(file, true, path => path == file);

            // For adult/moan.wav the current sound is the base name, a semicolon, then folder plus
            // file name: moan;adultmoan.wav. The scenario list holds adultmoan.wav.
            Assert.Equal("moan;adultmoan.wav", service.CurrentVocalSound);
            Assert.Equal(1, service.VocalRepeat);
            Assert.Equal(1, parameters.ReadInt(ParameterName.VocalRepeatInterval));
            Assert.True(service.IsSameAsCurrentVocal(file));
            Assert.Equal(new[] { "adultmoan.wav" }, service.ListScenarioSoundFiles());
        }
    }

    [Fact]
    public void StopIsTriggeredOnlyWhereTheParameterExists()
    {
        int stops = 0;
        parameters.Subscribe(ParameterName.VocalStop, (sender, args) => stops++, EventType.Trigger);
        // No VocalStop parameter exists yet, so this call fires no trigger.
        service.StopVocalSound();
        Assert.Equal(0, stops);
        parameters.Write(ParameterName.VocalStop, false);
        service.StopVocalSound();
        // A trigger subscriber hears the write as well as the trigger.
        Assert.Equal(2, stops);
    }

    [Fact]
    public void AuscultationLocationsHaveSoundVolumeAreaAndResponse()
    {
        var heard = new List<string>();
        // The first callback receives sound names and the second receives volumes; both get the
        // location.
        service.SubscribeToAuscultationLocation(AuscultationLocation.LeftUpperBowel,
            (location, sound) => heard.Add(location + " " + sound), (location, volume) => heard.Add(location + " " + volume));

        service.SetAuscultationSound(AuscultationLocation.LeftUpperBowel, "Hyperactive");
        service.SetAuscultationVolume(AuscultationLocation.LeftUpperBowel, 70);

        Assert.Equal(new[] { "LeftUpperBowel Hyperactive", "LeftUpperBowel 70" }, heard);
        // The left upper bowel location is stored under AuscultationBowelLeftUpper, with the words
        // in a different order.
        Assert.Equal("Hyperactive", parameters.ReadString(ParameterName.AuscultationBowelLeftUpper));
        Assert.Equal(70, service.GetAuscultationVolume(AuscultationLocation.LeftUpperBowel));
        Assert.Equal("Hyperactive", service.GetAuscultationSound(AuscultationLocation.LeftUpperBowel));
        Assert.Equal(AuscultationArea.RightLung, SoundService.GetAreaForLocation(AuscultationLocation.RightMiddleLobeAnteriorLungs));
        Assert.Equal(AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_MIDDLE_SELECT_RIGHT,
            SoundService.GetResponseForLocation(AuscultationLocation.RightMiddleLobeAnteriorLungs));
        // An undefined value such as 99 is rejected with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => SoundService.GetAreaForLocation((AuscultationLocation)99));
    }

    [Fact]
    public void AreaPresetsAreCheckedAgainstTheManikinsChoices()
    {
        var hearts = Writes(ParameterName.AuscultationHeartPresetName);
        // No heart preset parameter exists yet, so this call writes nothing.
        service.SetPresetForArea(AuscultationArea.Heart, "Murmur");
        Assert.Empty(hearts);

        parameters.Write(ParameterName.AuscultationHeartPresetName, "Normal");
        // After the test's own Normal write, Gallop adds no write. The next three calls add
        // Murmur, an empty string and Murmur again, so the final value is Murmur.
        service.SetPresetForArea(AuscultationArea.Heart, "Gallop");
        service.SetPresetForArea(AuscultationArea.Heart, "Murmur");
        service.SetPresetForArea(AuscultationArea.Heart, "Murmur");
        service.SetPresetForArea(AuscultationArea.Heart, "Murmur", forceUpdate: true);
        Assert.Equal(new[] { "Normal", "Murmur", "", "Murmur" }, hearts);
        Assert.Equal("Murmur", service.GetPresetForArea(AuscultationArea.Heart));

        // The bowel's response lists no choices, so any preset passes.
        parameters.Write(ParameterName.AuscultationBowelPresetName, "");
        service.SetPresetForArea(AuscultationArea.Bowel, "Anything");
        Assert.Equal("Anything", service.GetPresetForArea(AuscultationArea.Bowel));

        // The left lung is set through its anterior and posterior wholes; one of them must list
        // the preset.
        parameters.Write(ParameterName.AuscultationLungLeftWhole, "");
        parameters.Write(ParameterName.AuscultationLungLeftAnteriorWhole, "");
        // Gallop is refused for the left lung and the preset stays empty. Crackles is written to
        // the whole left lung and to both its anterior and posterior wholes.
        service.SetPresetForArea(AuscultationArea.LeftLung, "Gallop", includeLungSubPositions: true);
        Assert.Equal("", service.GetPresetForArea(AuscultationArea.LeftLung));
        service.SetPresetForArea(AuscultationArea.LeftLung, "Crackles", includeLungSubPositions: true);
        Assert.Equal("Crackles", parameters.ReadString(ParameterName.AuscultationLungLeftWhole));
        Assert.Equal("Crackles", parameters.ReadString(ParameterName.AuscultationLungLeftAnteriorWhole));
        Assert.Equal("Crackles", parameters.ReadString(ParameterName.AuscultationLungLeftPosteriorWhole));

        // This service throws for a right lung preset read, and a service built for
        // ManikinNumber29 throws even for the heart.
        Assert.Throws<ArgumentOutOfRangeException>(() => service.GetPresetForArea(AuscultationArea.RightLung));
        var unknown = new SoundService(parameters, ManikinNameEnum.ManikinNumber29);
        Assert.Throws<ArgumentOutOfRangeException>(() => unknown.GetPresetForArea(AuscultationArea.Heart));
    }

    [Fact]
    public void WholeAreasServeAManikinWithoutPresets()
    {
        // Given ManikinNumber28, this service works through the heart whole parameters. The preset
        // and the volume of 80 both land there, while the bowel volume creates no parameter.
        var little = new SoundService(parameters, ManikinNameEnum.ManikinNumber28);
        parameters.Write(ParameterName.AuscultationHeartWhole, "Normal");
        parameters.Write(ParameterName.AuscultationHeartWholeVolumePercent, 50);

        little.SetPresetForArea(AuscultationArea.Heart, "Murmur");
        little.SetAuscultationVolume(AuscultationArea.Heart, 80);
        little.SetAuscultationVolume(AuscultationArea.Bowel, 80);

        Assert.Equal("Murmur", little.GetPresetForArea(AuscultationArea.Heart));
        Assert.Equal(80, little.GetAuscultationVolume(AuscultationLocation.WholeHeart));
        Assert.False(parameters.Contains(ParameterName.AuscultationBowelWholeVolumePercent));
    }

    [Fact]
    public void LungVolumesAreSetWithTheirSubPositions()
    {
        // Only the right whole and right anterior whole volumes exist beforehand. After setting
        // 60, the posterior location also reads 60, and no left lung volume is created.
        parameters.Write(ParameterName.AuscultationLungRightWholeVolumePercent, 0);
        parameters.Write(ParameterName.AuscultationLungRightAnteriorWholeVolumePercent, 0);

        service.SetAuscultationVolume(AuscultationArea.RightLung, 60);

        Assert.Equal(60, service.GetAuscultationVolume(AuscultationLocation.RightAnteriorLung));
        Assert.Equal(60, service.GetAuscultationVolume(AuscultationLocation.RightPosteriorLung));
        Assert.Equal(60, parameters.ReadInt(ParameterName.AuscultationLungRightWholeVolumePercent));
        Assert.False(parameters.Contains(ParameterName.AuscultationLungLeftPosteriorWholeVolumePercent));
    }

    [Fact]
    public void AuscultationPresetsAreListedFromTheServerWithoutRepeats()
    {
        using (var folder = new ServerFolder())
        {
            // Presets come from wav files in response-named folders under Server/Auscultation. The
            // left lung draws on both its anterior and posterior folders, so Normal is found twice
            // but listed once.
            string presets = Path.Combine(folder.Server, "Auscultation");
            folder.Write(Path.Combine(presets, "R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_LEFT"), "Normal.wav");
            folder.Write(Path.Combine(presets, "R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_LEFT"), "Normal.wav");
            folder.Write(Path.Combine(presets, "R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_LEFT"), "Crackles.wav");

            // The list is sorted before the comparison, so only its content is checked. The heart
            // has no folder and yields an empty list.
            Assert.Equal(new[] { "Crackles", "Normal" }, service.ListAuscultationPresets(AuscultationArea.LeftLung).OrderBy(p => p));
            Assert.Empty(service.ListAuscultationPresets(AuscultationArea.Heart));
        }
    }

    [Fact]
    public void AuscultationChangesReachTheirEvents()
    {
        var events = new List<string>();
        service.AuscultationSoundChanged += info => events.Add(
            $"status {info.HeartPresetName} {info.LeftLungPresetName} {info.AuscultationGap} {info.KorotkoffVolume}");
        service.AuscultationHeartWholeChanged += s => events.Add($"heart {s.Name} {s.Volume}");
        service.AuscultationBowelWholeChanged += s => events.Add($"bowel {s.Name} {s.Volume}");
        service.AuscultationLeftLungWholeChanged += s => events.Add($"left {s.Name} {s.Volume}");
        service.AuscultationRightLungWholeChanged += s => events.Add($"right {s.Name} {s.Volume}");
        service.AuscultationLeftLungAnteriorPosteriorWholeChanged += (a, p) => events.Add($"left ap {a.Name} {p.Name}");
        service.AuscultationRightLungAnteriorPosteriorWholeChanged += (a, p) => events.Add($"right ap {a.Name} {p.Name}");
        // Written before Initialize, so the first status event, raised by Initialize, already
        // carries 3.
        parameters.Write(ParameterName.BloodPressureKorotkoffVolume, 3);
        service.Initialize();

        // Each following step adds exactly one entry. Unset names appear empty and unset volumes
        // appear as 0, for example "bowel Quiet 0".
        parameters.Write(ParameterName.AuscultationHeartPresetName, "Murmur");
        service.SetBloodPressureAuscultationGap(true);
        parameters.Write(ParameterName.AuscultationHeartWholeVolumePercent, 40);
        parameters.Write(ParameterName.AuscultationBowelWhole, "Quiet");
        parameters.Write(ParameterName.AuscultationLungLeftWhole, "Wheezes");
        parameters.Write(ParameterName.AuscultationLungRightWholeVolumePercent, 20);
        parameters.Write(ParameterName.AuscultationLungLeftPosteriorWhole, "Crackles");
        parameters.Write(ParameterName.AuscultationLungRightAnteriorWhole, "Stridor");

        Assert.Equal(new[] { "status   False 3", "status Murmur  False 3", "status Murmur  True 3", "heart  40",
            "bowel Quiet 0", "left Wheezes 0", "right  20", "left ap  Crackles", "right ap Stridor " }, events);
    }

    [Fact]
    public void MuteIsReportedAndCancelledPerManikinType()
    {
        var muting = new List<bool>();
        var times = new List<int>();
        service.AuscultationMuteChanged += muting.Add;
        service.AuscultationMuteTimeChanged += times.Add;
        service.Initialize();

        // After Initialize reports false, the two writes and the mute call add two true entries in
        // total.
        parameters.Write(ParameterName.SAPSAuscultationMute, true);
        parameters.Write(ParameterName.SAPSInitiateAuscultationMute, true);
        service.MuteAuscultation();
        parameters.Write(ParameterName.SAPSAuscultationMuteTime, 75);
        Assert.Equal(new[] { false, true, true }, muting);

        // For SimMan3G, cancelling sets the mute time to 15. After the session switches to
        // ManikinNumber28, cancelling sets 0, so times reads 75, 15, 0.
        service.CancelMuteAuscultation();
        Assert.Equal(15, service.AuscultationMuteTime);
        SessionManager.get().ManikinType = ManikinNameEnum.ManikinNumber28;
        service.CancelMuteAuscultation();
        Assert.Equal(new[] { 75, 15, 0 }, times);

        // A manikin given to the service wins over the session's.
        SessionManager.get().ManikinType = ManikinNameEnum.SimMan3G;
        parameters.Write(ParameterName.SAPSAuscultationMuteTime, 75);
        new SoundService(parameters, ManikinNameEnum.ManikinNumber28).CancelMuteAuscultation();
        // The other service's cancel writes 0 into the shared parameters, and this service reports
        // that value.
        Assert.Equal(0, service.AuscultationMuteTime);
    }

    [Fact]
    public void PregnancyContractionSoundIsSetByNameServerOrUpload()
    {
        var sounds = new List<string>();
        service.PregnancyContractionSoundChanged += sounds.Add;
        service.Initialize();
        // With no sound set, refreshing raises nothing, the sound stays empty and pregnancy sounds
        // are reported as unsupported.
        service.RefreshPregnancyContractionSound();
        Assert.False(service.SupportsPregnancySounds);
        Assert.Equal("", service.PregnancyContractionSound);

        using (var folder = new ServerFolder())
        {
            string file = folder.Write(folder.Vocal, "breath.wav");
            // A plain name is reported as given, and a {Server}; path is reported without its
            // prefix. A local file is reported by its file name whichever way the callback
            // answers, and afterwards breath.wav exists under Server/Session.
            service.SetPregnancyContractionSound("labour.wav");
            service.SetPregnancyContractionSound("{Server};push.wav", path => false);
            service.SetPregnancyContractionSound(file, path => false);
            service.SetPregnancyContractionSound(file, path => true);
            // The final refresh raises nothing new, leaving four entries.
            service.RefreshPregnancyContractionSound();

            Assert.Equal(new[] { "labour.wav", "push.wav", "breath.wav", "breath.wav" }, sounds);
            Assert.True(File.Exists(Path.Combine(folder.Server, "Session", "breath.wav")));
        }

        // A service that starts after the sound was set hears it at once.
        var later = new SoundService(parameters);
        later.PregnancyContractionSoundChanged += sounds.Add;
        later.Initialize();
        // The new service's Initialize raises the stored breath.wav once, which makes five
        // entries.
        Assert.Equal("breath.wav", sounds.Last());
        Assert.Equal(5, sounds.Count);
    }
}
