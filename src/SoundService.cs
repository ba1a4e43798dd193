/*
 * Connects the UI to the simulator parameter store for vocal playback, auscultation sounds and
 * volumes, auscultation mute, and pregnancy contraction sounds. Every read and write goes through
 * the injected ISimulatorParameters, or the global SimulatorApi parameters when none is given, so
 * the service keeps no sound state of its own. Initialize subscribes private handlers to parameter
 * changes; each handler re-reads the related parameters and raises a typed event with the current
 * values. The Refresh methods and TriggerEventsWithInitialState call the same handlers with null
 * arguments, so listeners can get current state without waiting for a change. Local files are
 * uploaded first, and the parameter is written only from the upload callback when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorService.Events;
using SimulatorService.Sound;
using SimulatorApi;
using ZalrevelUtil;
using NetClientLib;
using NetFileLib.Wcf.Client;

namespace SimulatorService {
    public class SoundService {
        /// <summary>
        /// Prefix for a file that is already on the server. IsSameAsCurrentVocal and
        /// SetPregnancyContractionSound strip it, while PlayPauseMedia writes it unchanged into
        /// VocalPlay, so the text after the ';' is the file name.
        /// </summary>
        private const string ServerMarker = "{Server};";
        
        /// <summary>
        /// Single source of truth: every property below reads it live, so values are never cached
        /// here.
        /// </summary>
        private readonly ISimulatorParameters _params;
        /// <summary>
        /// When null, each manikin-dependent call reads SessionManager.get().ManikinType at call
        /// time instead of a value fixed at construction.
        /// </summary>
        private readonly ManikinNameEnum? _manikin;

        /// <summary>
        /// Listeners receive nothing from parameter changes until Initialize has subscribed the
        /// handlers; Refresh calls raise these events at any time.
        /// </summary>
        public event EventListener<VocalSoundInfo> VocalSoundChanged;
        public event EventListener<bool> AuscultationMuteChanged;
        public event EventListener<int> AuscultationMuteTimeChanged;
        public event EventListener<AuscultationSoundInfo> AuscultationSoundChanged;
        public event EventListener<SoundWithVolume> AuscultationHeartWholeChanged;
        public event EventListener<SoundWithVolume> AuscultationBowelWholeChanged;
        public event EventListener<SoundWithVolume> AuscultationLeftLungWholeChanged;
        /// <summary>
        /// The first argument is the anterior sound and volume, the second the posterior, matching
        /// the order built in the handler.
        /// </summary>
        public event EventListener<SoundWithVolume, SoundWithVolume> AuscultationLeftLungAnteriorPosteriorWholeChanged;
        public event EventListener<SoundWithVolume> AuscultationRightLungWholeChanged;
        public event EventListener<SoundWithVolume, SoundWithVolume> AuscultationRightLungAnteriorPosteriorWholeChanged;
        public event EventListener<string> PregnancyContractionSoundChanged;

        public bool SupportsPregnancySounds => _params.Contains(ParameterName.PregnantSoundDuringContractions);
        public string CurrentVocalSound => _params.ReadString(ParameterName.VocalPlay);
        public int VocalRepeat => _params.ReadInt(ParameterName.VocalRepeat);
        public int AuscultationMuteTime => _params.ReadInt(ParameterName.SAPSAuscultationMuteTime);
        /// <summary>
        /// Returns an empty string, without reading, when the store has no pregnancy parameter, so
        /// callers need no Contains check.
        /// </summary>
        public string PregnancyContractionSound =>
            SupportsPregnancySounds ? _params.ReadString(ParameterName.PregnantSoundDuringContractions) : string.Empty;
        
        /// <summary>
        /// VocalPlayerStatus 1 counts as playing and 2 as paused; any other value makes both
        /// properties false.
        /// </summary>
        public bool IsVocalSoundPlaying => _params.ReadInt(ParameterName.VocalPlayerStatus) == 1;
        public bool IsVocalSoundPaused => _params.ReadInt(ParameterName.VocalPlayerStatus) == 2;

        /// <summary>
        /// Both arguments are optional; passing a store and manikin lets the service run without
        /// the global API and session lookups.
        /// </summary>
        public SoundService(ISimulatorParameters parameters = null, ManikinNameEnum? manikin = null) {
            _params = parameters ?? SimulatorApi.SimulatorApi.Parameters;
            _manikin = manikin;
        }

        /// <summary>
        /// Must run before any change event can reach the public events.
        /// </summary>
        public void Initialize() {
            Subscribe();
        }
        
        /// <summary>
        /// Several parameters share one handler because each handler rebuilds its whole payload,
        /// for example a change to either the heart sound or its volume yields the same
        /// SoundWithVolume of both.
        /// </summary>
        private void Subscribe() {
            _params.Subscribe(ParameterName.VocalPlay, OnVocalEvent);
            _params.Subscribe(ParameterName.VocalPlayerStatus, OnVocalEvent);
            _params.Subscribe(ParameterName.VocalRepeat, OnVocalEvent);
            //SAPS Auscultation Mute
            _params.Subscribe(ParameterName.SAPSInitiateAuscultationMute, OnAuscultationMuteEnabledChanged, EventType.Triggered, false);
            // Both mute parameters feed one handler that reports muting only when both are
            // enabled, so a change to either re-evaluates the pair.
            _params.Subscribe(ParameterName.SAPSAuscultationMute, OnAuscultationMuteEnabledChanged, EventType.Triggered, false);
            _params.Subscribe(ParameterName.SAPSAuscultationMuteTime, OnAuscultationMuteTimeChanged);
            //SAPS Auscultation
            _params.Subscribe(ParameterName.AuscultationHeartPresetName, OnAuscultationStatusChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftPresetName, OnAuscultationStatusChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightPresetName, OnAuscultationStatusChanged);
            _params.Subscribe(ParameterName.AuscultationBowelPresetName, OnAuscultationStatusChanged);
            // These two blood-pressure parameters are folded into the same AuscultationSoundInfo
            // as the area presets.
            _params.Subscribe(ParameterName.BloodPressureAuscultationGap, OnAuscultationStatusChanged, EventType.ValueChanged, true);
            _params.Subscribe(ParameterName.BloodPressureKorotkoffVolume, OnAuscultationStatusChanged, EventType.ValueChanged, true);
            //SAPS Auscultation Areas
            _params.Subscribe(ParameterName.AuscultationHeartWhole, OnAuscultationHeartWholeChanged);
            _params.Subscribe(ParameterName.AuscultationHeartWholeVolumePercent, OnAuscultationHeartWholeChanged);
            _params.Subscribe(ParameterName.AuscultationBowelWhole, OnAuscultationBowelWholeChanged);
            _params.Subscribe(ParameterName.AuscultationBowelWholeVolumePercent, OnAuscultationBowelWholeChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftWhole, OnAuscultationLeftLungWholeChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftWholeVolumePercent, OnAuscultationLeftLungWholeChanged);
            // Anterior and posterior sound and volume parameters share a handler, so any one of
            // these four changes raises one event carrying both sub-positions.
            _params.Subscribe(ParameterName.AuscultationLungLeftAnteriorWhole, OnAuscultationLeftLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftAnteriorWholeVolumePercent, OnAuscultationLeftLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftPosteriorWhole, OnAuscultationLeftLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungLeftPosteriorWholeVolumePercent, OnAuscultationLeftLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightWhole, OnAuscultationRightLungWholeChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightWholeVolumePercent, OnAuscultationRightLungWholeChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightAnteriorWhole, OnAuscultationRightLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightAnteriorWholeVolumePercent, OnAuscultationRightLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightPosteriorWhole, OnAuscultationRightLungAnteriorPosteriorChanged);
            _params.Subscribe(ParameterName.AuscultationLungRightPosteriorWholeVolumePercent, OnAuscultationRightLungAnteriorPosteriorChanged);
            //SAPS Pregnancy Contraction
            _params.Subscribe(ParameterName.PregnantSoundDuringContractions, OnPregnancyContractionChanged, EventType.ValueChanged, true);
        }

        /// <summary>
        /// Each call creates its own pair of local handlers that capture location and metadata. The
        /// callbacks receive the location and a freshly read value, not the event args, so one
        /// callback can serve many locations.
        /// </summary>
        public void SubscribeToAuscultationLocation(AuscultationLocation location, 
            EventListener<AuscultationLocation, string> onSoundSchemeChanged,
            EventListener<AuscultationLocation, int> onSoundVolumeChanged) {
            var metadata = AuscultationLocationMetadata.For(location); 
            
            _params.Subscribe(metadata.Parameter, Handler);
            _params.Subscribe(metadata.VolumeParameter, HandlerVolume);

            // The return ends the method body; the local functions below only exist as the
            // handlers registered above.
            return;
            
            void Handler(object sender, PropertyChangedEventArgs args) {
                onSoundSchemeChanged(
                    location, 
                    _params.ReadString(metadata.Parameter));
            }
            
            void HandlerVolume(object sender, PropertyChangedEventArgs args) {
                onSoundVolumeChanged(
                    location, 
                    _params.ReadInt(metadata.VolumeParameter));
            }
        }

        /// <summary>
        /// Pushes current mute time, auscultation status and all whole-area sounds to listeners.
        /// Vocal and pregnancy state are not included; use their own Refresh methods.
        /// </summary>
        public void TriggerEventsWithInitialState() {
            OnAuscultationMuteTimeChanged(null, null);
            OnAuscultationStatusChanged(null, null);

            RefreshAuscultationHeartWhole();
            RefreshAuscultationBowelWhole();
            RefreshAuscultationBothLungsWhole();

            RefreshAuscultationStatus();
        }

        public void RefreshAuscultationHeartWhole() {
            OnAuscultationHeartWholeChanged(null, null);
        }

        public void RefreshAuscultationBowelWhole() {
            OnAuscultationBowelWholeChanged(null, null);
        }

        public void RefreshAuscultationBothLungsWhole() {
            OnAuscultationLeftLungWholeChanged(null, null);
            OnAuscultationLeftLungAnteriorPosteriorChanged(null, null);
            OnAuscultationRightLungWholeChanged(null, null);
            OnAuscultationRightLungAnteriorPosteriorChanged(null, null);
        }

        /// <summary>
        /// The pregnancy parameter only exists on some setups, so the handler is skipped when it is
        /// absent.
        /// </summary>
        public void RefreshPregnancyContractionSound() {
            if (_params.Contains(ParameterName.PregnantSoundDuringContractions)) {
                OnPregnancyContractionChanged(null, null);
            }
        }

        public void RefreshAuscultationStatus() {
            OnAuscultationStatusChanged(null, null);
        }
        
        public void RefreshVocalSoundStatus() {
            OnVocalEvent(null, null);
        }

        public List<string> ListScenarioSoundFiles() {
            // Lists .wav files in the "{Session}" directory through the network client; the result
            // reflects the server at call time.
            return NetClientManager.sGet().getFilesInDirectory("{Session}", false, "*.wav").ToList();
        }

        /// <summary>
        /// An area can map to several response enum values; presets from each are concatenated and
        /// Distinct keeps the first occurrence in order. Example: lists [A, B] and [B, C] give [A,
        /// B, C].
        /// </summary>
        public List<string> ListAuscultationPresets(AuscultationArea area) {
            var options = new List<string>();
            var areaMeta = AuscultationAreaMetadata.For(area, _manikin ?? SessionManager.get().ManikinType);
            foreach (var response in areaMeta.PresetEnumValues) {
                var responseEnumString = response.ToString();
                options.AddRange(NetClientManager.sGet().getAuscultationPresets(responseEnumString));
            }

            return options.Distinct().ToList();
        }

        public string GetAuscultationSound(AuscultationLocation location) {
            var parameter = AuscultationLocationMetadata.For(location).Parameter;
            return _params.ReadString(parameter);
        }

        public int GetAuscultationVolume(AuscultationLocation location) {
            var parameter = AuscultationLocationMetadata.For(location).VolumeParameter;
            return _params.ReadInt(parameter);
        }

        /// <summary>
        /// Static because the mapping depends only on location metadata, not on the store.
        /// </summary>
        public static AuscultationArea GetAreaForLocation(AuscultationLocation location) {
            return AuscultationLocationMetadata.For(location).Area; 
        }

        public static AllResponsesEnum GetResponseForLocation(AuscultationLocation location) {
            return AuscultationLocationMetadata.For(location).ResponseEnumValue; 
        }

        /// <summary>
        /// VocalPlay holds "label;fileName", so a value without ';' never matches. Server names
        /// lose the marker and local paths go through GetUniqueFileName, and then the result is
        /// compared case-insensitively with the part after the first ';'. Example: current
        /// "{Server};adult.wav" and argument "{Server};Adult.wav" match.
        /// </summary>
        public bool IsSameAsCurrentVocal(string fileName) {
            var other = CurrentVocalSound;

            if (other == null || !other.Contains(";")) return false;
            
            if (fileName.StartsWith(ServerMarker)) {
                fileName = fileName.Substring(ServerMarker.Length);
            } else {
                fileName = GetUniqueFileName(fileName);
            }

            var currentFileName = other.Split(';')[1];
            return fileName.Equals(currentFileName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// -1 becomes 1; any other value, including 1 or 3, becomes -1.
        /// </summary>
        public void ToggleVocalRepeat() {
            int newValue =
                VocalRepeat == -1 ? 1 : -1;
            _params.Write(ParameterName.VocalRepeat, newValue);
        }

        public void StopVocalSound() {
            // Triggers the stop only where the store defines VocalStop; otherwise the call does
            // nothing.
            if (_params.Contains(ParameterName.VocalStop))
                _params.TriggerEvent(ParameterName.VocalStop);
        }

        /// <summary>
        /// The order of the checks matters. The same file toggles pause or resume only when
        /// allowPause is set and the player reports playing or paused. Otherwise a server file is
        /// played again, and a local file plays only if it exists and the predicate approves it. If
        /// none of these applies, nothing is written.
        /// </summary>
        public void PlayPauseMedia(
            string vocalFile,
            bool allowPause,
            Predicate<string> willUserAllowTransferIfFileIsBig) {
            
            // True when vocalFile names the file already in VocalPlay, not necessarily one that is
            // audible.
            var shouldBePaused = IsSameAsCurrentVocal(vocalFile);
            if (shouldBePaused && allowPause && IsVocalSoundPlaying) {
                _params.Write(ParameterName.VocalPause, true);
            } else if (shouldBePaused && allowPause && IsVocalSoundPaused) {
                _params.Write(ParameterName.VocalPause, false);
            } else if (vocalFile.StartsWith(ServerMarker)) {
                if (shouldBePaused) {
                    // Clearing first makes the following write a real value change, so replaying
                    // the same server file is noticed.
                    _params.Write(ParameterName.VocalPlay, "");
                }

                _params.Write(ParameterName.VocalVolumePercent, 100);
                _params.Write(ParameterName.VocalPlay, vocalFile);
                // "Server"; "sound_file_name_no_ext.wav"
            } else if (File.Exists(vocalFile) && willUserAllowTransferIfFileIsBig(vocalFile)) {
                // 'play' the file from the app
                // set parameter, upload, wait for ack -> set parameter (vocal)

                // final value for VocalPlay
                var label = Path.GetFileNameWithoutExtension(vocalFile);

                // unique vocal file name
                var uploadedFileName = GetUniqueFileName(vocalFile);
                // The upload target is a server-relative form of the unique name. The parameter
                // value joins label and unique name: a file "cough.wav" with unique name
                // "adultcough.wav" gives "cough;adultcough.wav".
                var newName = FolderManager.Get().MakeRelativeServerPath(uploadedFileName);
                var parameterValue = string.Join(";", label, uploadedFileName);
                // Repeat counts above 1 are reduced to 1; -1 and 1 are left as they are. The
                // repeat interval is then always set to 1.
                if (VocalRepeat > 1) {
                    _params.Write(SimulatorApi.ParameterName.VocalRepeat, 1);
                }
                _params.Write(SimulatorApi.ParameterName.VocalRepeatInterval, 1);
                // Same clear-then-write pattern as for server files, so replaying an identical
                // upload changes VocalPlay.
                if (CurrentVocalSound == parameterValue) {
                    _params.Write(ParameterName.VocalPlay, "");
                }

                _params.Write(ParameterName.VocalVolumePercent, 100);

                // parameterValue travels as the callback state and is written to VocalPlay only on
                // success; after a failed upload VocalPlay keeps whatever was written before.
                NetClientManager.sGet().uploadFile(vocalFile, newName,
                    (_, value, success) => {
                        if (success) {
                            _params.Write(ParameterName.VocalPlay, (string) value);
                        }
                    },
                    parameterValue
                );
            }
        }

        public void SetAuscultationSound(AuscultationLocation location, string value) {
            var parameter = AuscultationLocationMetadata.For(location).Parameter;
            _params.Write(parameter, value);
        }

        public void SetAuscultationVolume(AuscultationLocation location, int volumePercent) {
            var parameter = AuscultationLocationMetadata.For(location).VolumeParameter;
            _params.Write(parameter, volumePercent);
        }

        /// <summary>
        /// Does nothing if the store lacks the area's volume parameter. For lungs the anterior and
        /// posterior volumes are set before the whole-area volume.
        /// </summary>
        public void SetAuscultationVolume(AuscultationArea area, int newVolume) {
            var parameter = AuscultationAreaMetadata.For(area, 
                _manikin ?? SessionManager.get().ManikinType).VolumeParameter;

            if (!_params.Contains(parameter)) return;
            
            if (area == AuscultationArea.LeftLung || area == AuscultationArea.RightLung) {
                SetVolumeForLungSubPosition(area, newVolume);
            }
            _params.Write(parameter, newVolume);
        }

        /// <summary>
        /// Silently returns when the store lacks the parameter or when the preset is known to be
        /// unavailable. includeLungSubPositions copies the preset to the anterior and posterior
        /// lung parameters before the area write.
        /// </summary>
        public void SetPresetForArea(AuscultationArea area, string preset,
            bool forceUpdate = false, bool includeLungSubPositions = false) {
            var manikin = _manikin ?? SessionManager.get().ManikinType;
            var metadata = AuscultationAreaMetadata.For(area, manikin);
            var parameter = metadata.PresetParameter;

            if (!_params.Contains(parameter)) return;
            
            // Unavailable only if every response enum has a non-empty choice list without the
            // preset; a null or empty list counts as available. Example: lists [A, B] and [] with
            // preset C give false, so the write goes ahead. With no enum values, All returns true
            // and nothing is written.
            var presetNotAvailable = metadata.PresetEnumValues.All(responseParameter => {
                var choices = ManikinCapabilitiesModel.get()
                    .GetChoices(responseParameter, _manikin ?? SessionManager.get().ManikinType);
                return choices?.Count > 0 && !choices.Contains(preset);
            });

            if (presetNotAvailable) return;

            if (includeLungSubPositions) {
                if (area == AuscultationArea.LeftLung || area == AuscultationArea.RightLung) {
                    SetPresetForLungSubPosition(area, preset);
                }
            }

            // works for default presets
            if (forceUpdate && preset == _params.ReadString(parameter)) {
                // With forceUpdate, clearing first turns rewriting an identical preset into a
                // change that subscribers see.
                _params.Write(parameter, "");
            }

            _params.Write(parameter, preset);
        }

        /// <summary>
        /// Unlike the setters, which return silently, a missing parameter throws here.
        /// </summary>
        public string GetPresetForArea(AuscultationArea area) {
            var parameter = AuscultationAreaMetadata.For(area, 
                _manikin ?? SessionManager.get().ManikinType).PresetParameter;
            if (!_params.Contains(parameter)) {
                throw new ArgumentOutOfRangeException($"Unable to find parameter {parameter}");
            }
            return _params.ReadString(parameter);
        }

        public void SetPregnancyContractionSound(string fileName) {
            _params.Write(ParameterName.PregnantSoundDuringContractions, fileName);
        }
        
        /// <summary>
        /// Stores the bare server name without the marker, unlike VocalPlay. A local file must
        /// exist and be approved by the predicate; its unique name is written only after a
        /// successful upload.
        /// </summary>
        public void SetPregnancyContractionSound(string vocalFile, Predicate<string> willUserAllowTransferIfFileIsBig) {
            if (vocalFile.StartsWith(ServerMarker)) {
                // Strips the marker prefix.
                SetPregnancyContractionSound(vocalFile.Substring(ServerMarker.Length));
            } else if (File.Exists(vocalFile) && willUserAllowTransferIfFileIsBig(vocalFile)) {
                var uploadedFileName = GetUniqueFileName(vocalFile);
                var newName = FolderManager.Get().MakeRelativeServerPath(uploadedFileName);
                NetClientManager.sGet().uploadFile(vocalFile, newName,
                    (file, value, success) => {
                        if (success) {
                            SetPregnancyContractionSound((string) value);
                        }
                    },
                    uploadedFileName);
            }
        }

        public void SetBloodPressureAuscultationGap(bool value) {
            _params.Write(ParameterName.BloodPressureAuscultationGap, value);
        }

        public void SetBloodPressureKorotkoffVolume(int value) {
            _params.Write(ParameterName.BloodPressureKorotkoffVolume, value);
        }

        public void MuteAuscultation() {
            // Only triggers the event; the resulting mute state reaches listeners through
            // OnAuscultationMuteEnabledChanged.
            _params.TriggerEvent(ParameterName.SAPSInitiateAuscultationMute);
        }

        public void CancelMuteAuscultation() {
            // On manikins not listed in IsSimMan3G, cancelling simply writes 0.
            var muteTime = 0;
            if (IsSimMan3G()) {
                // prevent heartbeat synch issues
                muteTime = _params.ReadInt(ParameterName.SAPSAuscultationMuteTime) % 30;
            }

            _params.Write(ParameterName.SAPSAuscultationMuteTime, muteTime);
        }

        /// <summary>
        /// Ignores sender and args, which lets the Refresh methods pass null.
        /// </summary>
        private void OnVocalEvent(object sender, EventArgs args) {
            VocalSoundChanged?.Invoke(VocalSoundInfo.FromParameters(_params));
        }

        private void OnAuscultationMuteEnabledChanged(object sender, EventArgs args) {
            // Muting requires both parameters enabled; either one alone reports false.
            var muting = _params.IsEnabled(ParameterName.SAPSAuscultationMute)
                         && _params.IsEnabled(ParameterName.SAPSInitiateAuscultationMute);

            AuscultationMuteChanged?.Invoke(muting);
        }

        private void OnAuscultationMuteTimeChanged(object sender, EventArgs args) {
            var muteTime = _params.ReadInt(ParameterName.SAPSAuscultationMuteTime);
            AuscultationMuteTimeChanged?.Invoke(muteTime);
        }
        
        /// <summary>
        /// The whole auscultation snapshot is rebuilt from the store whichever subscribed parameter
        /// changed.
        /// </summary>
        private void OnAuscultationStatusChanged(object sender, EventArgs args) {
            AuscultationSoundChanged?.Invoke(AuscultationSoundInfo.FromParameters(_params));
        }

        private void OnAuscultationHeartWholeChanged(object sender, EventArgs args) {
            // The sound name and volume are read together, so the event reflects both current
            // values even when only one changed.
            var heartWholeInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationHeartWhole, 
                ParameterName.AuscultationHeartWholeVolumePercent
            );
            AuscultationHeartWholeChanged?.Invoke(heartWholeInfo);
        }

        private void OnAuscultationBowelWholeChanged(object sender, PropertyChangedEventArgs e) {
            var bowelWholeInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationBowelWhole, 
                ParameterName.AuscultationBowelWholeVolumePercent
            );
            AuscultationBowelWholeChanged?.Invoke(bowelWholeInfo);
        }

        private void OnAuscultationLeftLungWholeChanged(object sender, PropertyChangedEventArgs e) {
            var leftLungWholeInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungLeftWhole, 
                ParameterName.AuscultationLungLeftWholeVolumePercent
            );
            AuscultationLeftLungWholeChanged?.Invoke(leftLungWholeInfo);
        }

        /// <summary>
        /// Builds both sub-positions on every call so that listeners always get a consistent
        /// anterior/posterior pair.
        /// </summary>
        private void OnAuscultationLeftLungAnteriorPosteriorChanged(object sender, PropertyChangedEventArgs e) {
            var leftLungAPInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungLeftAnteriorWhole, 
                ParameterName.AuscultationLungLeftAnteriorWholeVolumePercent
            );
            var leftLungPPInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungLeftPosteriorWhole, 
                ParameterName.AuscultationLungLeftPosteriorWholeVolumePercent
            );
            AuscultationLeftLungAnteriorPosteriorWholeChanged?.Invoke(leftLungAPInfo, leftLungPPInfo);
        }

        private void OnAuscultationRightLungWholeChanged(object sender, PropertyChangedEventArgs e) {
            var rightLungWholeInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungRightWhole, 
                ParameterName.AuscultationLungRightWholeVolumePercent
            );
            AuscultationRightLungWholeChanged?.Invoke(rightLungWholeInfo);
        }

        /// <summary>
        /// Mirror of the left-lung handler for the right-lung parameters.
        /// </summary>
        private void OnAuscultationRightLungAnteriorPosteriorChanged(object sender, PropertyChangedEventArgs e) {
            var rightLungAPInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungRightAnteriorWhole, 
                ParameterName.AuscultationLungRightAnteriorWholeVolumePercent
            );
            var rightLungPPInfo = SoundWithVolume.FromParameters(
                _params, 
                ParameterName.AuscultationLungRightPosteriorWhole, 
                ParameterName.AuscultationLungRightPosteriorWholeVolumePercent
            );
            AuscultationRightLungAnteriorPosteriorWholeChanged?.Invoke(rightLungAPInfo, rightLungPPInfo);
        }

        /// <summary>
        /// Only subscribed when Initialize runs; RefreshPregnancyContractionSound calls it only if
        /// the parameter exists.
        /// </summary>
        private void OnPregnancyContractionChanged(object sender, PropertyChangedEventArgs e) {
            var filename = _params.ReadString(ParameterName.PregnantSoundDuringContractions);
            PregnancyContractionSoundChanged?.Invoke(filename);
        }

        /// <summary>
        /// Precondition: fileName starts with the user vocal base directory, because that many
        /// leading characters are cut without comparing them, and a shorter path throws. Separators
        /// are then removed: with base "C:\Snd", "C:\Snd\adult\cough.wav" gives "adultcough.wav".
        /// </summary>
        private static string GetUniqueFileName(string fileName) {
            var relativePath = fileName.Substring(FolderManager.Get().GetUserVocalSoundBaseDirectory().Length);
            var fileNameRelativeToSrv = relativePath.Replace(Path.DirectorySeparatorChar.ToString(), "");
            return fileNameRelativeToSrv;
        }


        /// <summary>
        /// True only for the five listed manikin types; it decides how CancelMuteAuscultation
        /// computes the mute time.
        /// </summary>
        private bool IsSimMan3G() {
            switch (_manikin ?? SessionManager.get().ManikinType) {
                case ManikinNameEnum.SimMan3G:
                case ManikinNameEnum.SimMan3GPlus:
                case ManikinNameEnum.SimManW:
                case ManikinNameEnum.Michelle_DO_NOT_USE:
                case ManikinNameEnum.Victoria:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sub-position support is detected by the anterior parameter alone; when present, anterior
        /// and posterior both get the preset. Areas other than the two lungs are ignored.
        /// </summary>
        private void SetPresetForLungSubPosition(AuscultationArea area, string preset) {
            if (area == AuscultationArea.LeftLung && _params.Contains(ParameterName.AuscultationLungLeftAnteriorWhole)) {
                _params.Write(ParameterName.AuscultationLungLeftAnteriorWhole, preset);
                _params.Write(ParameterName.AuscultationLungLeftPosteriorWhole, preset);
            } else if (area == AuscultationArea.RightLung && _params.Contains(ParameterName.AuscultationLungRightAnteriorWhole)) {
                _params.Write(ParameterName.AuscultationLungRightAnteriorWhole, preset);
                _params.Write(ParameterName.AuscultationLungRightPosteriorWhole, preset);
            }
        }

        /// <summary>
        /// Same detection as for presets, using the anterior volume parameter; both sub-positions
        /// receive the same percent.
        /// </summary>
        private void SetVolumeForLungSubPosition(AuscultationArea area, int volume) {
            if (area == AuscultationArea.LeftLung && 
                _params.Contains(ParameterName.AuscultationLungLeftAnteriorWholeVolumePercent)) {
                _params.Write(ParameterName.AuscultationLungLeftAnteriorWholeVolumePercent, volume);
                _params.Write(ParameterName.AuscultationLungLeftPosteriorWholeVolumePercent, volume);
            } else if (area == AuscultationArea.RightLung && 
                       _params.Contains(ParameterName.AuscultationLungRightAnteriorWholeVolumePercent)) {
                _params.Write(ParameterName.AuscultationLungRightAnteriorWholeVolumePercent, volume);
                _params.Write(ParameterName.AuscultationLungRightPosteriorWholeVolumePercent, volume);
            }
        }
    }
}
