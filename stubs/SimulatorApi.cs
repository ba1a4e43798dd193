// Stand-in for the maker's SimulatorApi library, the client of the simulator's parameter service:
// an in-memory parameter store that calls its subscribers the way the services expect.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace SimulatorApi
{
    /// <summary>
    /// The simulator parameters that the services use.
    /// </summary>
    public enum ParameterName
    {
        AirFlowBlocked, AirwayDecreasedCervicalMotion, AirwayFBAO, AirwayLaryngospasmPercent,
        AirwayLungCompliancePercent, AirwayLungResistanceLeftPercent, AirwayLungResistanceRightPercent,
        AirwayObstructionMaximalLimit, AirwayObstructionNoLimit, AirwayObstructionSevereLimit,
        AirwayObstructionUpper, AirwayOpenBreathsMinNrOKVentsPhase1, AirwayOpenBreathsMinNrOKVentsPhase2,
        AirwayPharyngealObstruction, AirwayPneumothoraxLeftVer2, AirwayPneumothoraxRightVer2,
        AirwayResistance, AirwayStomachDecompression, AirwayTongueEdemaPercent,
        AirwayTracheostomaOpeningPercent, AirwayTrismus, AuscultationBowelLeftLower,
        AuscultationBowelLeftLowerVolumePercent, AuscultationBowelLeftUpper,
        AuscultationBowelLeftUpperVolumePercent, AuscultationBowelPresetName, AuscultationBowelRightLower,
        AuscultationBowelRightLowerVolumePercent, AuscultationBowelRightUpper,
        AuscultationBowelRightUpperVolumePercent, AuscultationBowelWhole,
        AuscultationBowelWholeVolumePercent, AuscultationHeartAortic, AuscultationHeartAorticVolumePercent,
        AuscultationHeartMitral, AuscultationHeartMitralVolumePercent, AuscultationHeartPresetName,
        AuscultationHeartPulmonary, AuscultationHeartPulmonaryVolumePercent, AuscultationHeartTricuspid,
        AuscultationHeartTricuspidVolumePercent, AuscultationHeartWhole,
        AuscultationHeartWholeVolumePercent, AuscultationLungLeftAnteriorLower,
        AuscultationLungLeftAnteriorLowerVolumePercent, AuscultationLungLeftAnteriorUpper,
        AuscultationLungLeftAnteriorUpperVolumePercent, AuscultationLungLeftAnteriorWhole,
        AuscultationLungLeftAnteriorWholeVolumePercent, AuscultationLungLeftPosteriorLower,
        AuscultationLungLeftPosteriorLowerVolumePercent, AuscultationLungLeftPosteriorUpper,
        AuscultationLungLeftPosteriorUpperVolumePercent, AuscultationLungLeftPosteriorWhole,
        AuscultationLungLeftPosteriorWholeVolumePercent, AuscultationLungLeftPresetName,
        AuscultationLungLeftWhole, AuscultationLungLeftWholeVolumePercent,
        AuscultationLungRightAnteriorLower, AuscultationLungRightAnteriorLowerVolumePercent,
        AuscultationLungRightAnteriorMiddle, AuscultationLungRightAnteriorMiddleVolumePercent,
        AuscultationLungRightAnteriorUpper, AuscultationLungRightAnteriorUpperVolumePercent,
        AuscultationLungRightAnteriorWhole, AuscultationLungRightAnteriorWholeVolumePercent,
        AuscultationLungRightPosteriorLower, AuscultationLungRightPosteriorLowerVolumePercent,
        AuscultationLungRightPosteriorUpper, AuscultationLungRightPosteriorUpperVolumePercent,
        AuscultationLungRightPosteriorWhole, AuscultationLungRightPosteriorWholeVolumePercent,
        AuscultationLungRightPresetName, AuscultationLungRightWhole,
        AuscultationLungRightWholeVolumePercent, BagMaskVentilationDirection, BilateralTensionPneumothorax,
        BleedingBloodLossMl, BleedingBloodTankLossMl, BleedingFilledBloodTankVolumeMl,
        BleedingLowerPortBleedingType, BleedingLowerPortEnabled, BleedingLowerPortValue,
        BleedingMeasuredBloodFlow, BleedingRateFactor, BleedingUpperPortBleedingType,
        BleedingUpperPortEnabled, BleedingUpperPortValue, BleedingUterusBleedingMlPerMinute,
        BlinkingFrequenzy, BloodPressureAuscultationGap, BloodPressureKorotkoffVolume, BreathingDirection,
        BreathingPattern, CantIntubate, CantVentilate, CapillaryRefillTimeEnabled,
        CapillaryRefillTimeLeftHandSeconds, CapillaryRefillTimeSternumSeconds, ChestRise, ConvulsionsType,
        CurrentPupilSizeLeftDoc, CurrentPupilSizeRightDoc, DocOverridePupilSizeLeft,
        DocOverridePupilSizeRight, EnableAutomaticMode, EnlargedLiver, ExternalLungMode, EyelidStatus,
        EyesShutdown, FontanelleIsFull, HalfWayOpen, HasBleeding, HasFluids, HeadLimp, HeadSeizure,
        IntubationMistakeBool, LeftSidedTensionPneumothorax, LightInEyes, LightSensitivity,
        LungRecruitmentBool, MuscleToneType, NoPupilResponseLeftEye, NoPupilResponseRightEye, OpenEyesLeft,
        OpenEyesRight, OverrideBlinkingFrequenzy, OverrideRespRate, PauseSimulation,
        PregnantSoundDuringContractions, PulseCentral, PulseCentralLimited, PulseFemoral,
        PulseFemoralLimited, PulseLeftArm, PulseLeftArmLimited, PulseLeftFoot, PulseLeftFootLimited,
        PulseLeftHand, PulseLeftHandLimited, PulseLeftLeg, PulseLeftLegLimited, PulseNeck,
        PulseNeckLimited, PulseRightArm, PulseRightArmLimited, PulseRightFoot, PulseRightFootLimited,
        PulseRightHand, PulseRightHandLimited, PulseRightLeg, PulseRightLegLimited, PulseRulesEnabled,
        PulseSilence, PulseUmbilical, PulseUmbilicalLimited, ReducedPapillaeSpeedMode, ResetAll,
        ResetBloodVolume, ResetOpenEyes, RespRate, RespirationCO2Exhalation, RightSidedTensionPneumothorax,
        SAPSAuscultationMute, SAPSAuscultationMuteTime, SAPSBlinkEyeCommand, SAPSBlinkEyeCommandLocal,
        SAPSInitiateAuscultationMute, SAPSLinkedPupils, SAPSPresetSelection, SAPSResetEyesCommand,
        SAPSSpontaneousBreathVolumeLeftLung, SAPSSpontaneousBreathVolumeRightLung, ScenarioStarted,
        SecretionsEars, SecretionsEyes, SecretionsFroth, SecretionsMouth, SecretionsNose,
        SecretionsSweatAmount, SecretionsUrine, SeizureIntensityPercent, StartedSimulation,
        StomachDistentionEnabled, StomachDistentionInflate, StomachDistentionReleaseAir,
        StomachInflationMain, TongueFallback, TorsoMotionPercent, VlungLeft, VlungRight, VocalPause,
        VocalPlay, VocalPlayerStatus, VocalRepeat, VocalRepeatInterval, VocalStop, VocalVolumePercent
    }

    /// <summary>
    /// What a subscriber hears: changes of the value, or triggers. Each meaning has two names.
    /// </summary>
    public enum EventType
    {
        OnChanged,
        ValueChanged = OnChanged,
        Trigger,
        Triggered = Trigger,
    }

    public interface ISimulatorParameters
    {
        bool ReadBool(ParameterName name);
        int ReadInt(ParameterName name);
        double ReadDouble(ParameterName name);
        string ReadString(ParameterName name);
        string ToString(ParameterName name);
        void Write(ParameterName name, bool value);
        void Write(ParameterName name, int value);
        void Write(ParameterName name, double value);
        void Write(ParameterName name, string value);
        bool Contains(ParameterName name);
        bool IsNull(ParameterName name);
        bool IsEnabled(ParameterName name);
        void TriggerEvent(ParameterName name);
        void Subscribe(ParameterName name, PropertyChangedEventHandler handler,
            EventType eventType = default(EventType), bool notifyCurrentValue = false);
    }

    /// <summary>
    /// Parameters held in memory. A parameter exists once it has been written; reads convert
    /// between kinds, and an absent parameter reads as false, 0, 0.0 or null.
    /// </summary>
    public class SimulatorParameters : ISimulatorParameters
    {
        private readonly Dictionary<ParameterName, object> values = new Dictionary<ParameterName, object>();
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public bool ReadBool(ParameterName name) => Read(name, value => Convert.ToBoolean(value, CultureInfo.InvariantCulture));
        public int ReadInt(ParameterName name) => Read(name, value => Convert.ToInt32(value, CultureInfo.InvariantCulture));
        public double ReadDouble(ParameterName name) => Read(name, value => Convert.ToDouble(value, CultureInfo.InvariantCulture));
        public string ReadString(ParameterName name) => Read(name, value => Convert.ToString(value, CultureInfo.InvariantCulture));
        public string ToString(ParameterName name) => ReadString(name);

        public void Write(ParameterName name, bool value) => Store(name, value);
        public void Write(ParameterName name, int value) => Store(name, value);
        public void Write(ParameterName name, double value) => Store(name, value);
        public void Write(ParameterName name, string value) => Store(name, value);

        public bool Contains(ParameterName name)
        {
            lock (values)
            {
                return values.ContainsKey(name);
            }
        }

        public bool IsNull(ParameterName name) => !Contains(name);

        public bool IsEnabled(ParameterName name) => Contains(name) && ReadBool(name);

        /// <summary>
        /// Calls the parameter's trigger subscribers; the value stays as it is.
        /// </summary>
        public void TriggerEvent(ParameterName name)
        {
            Notify(name, EventType.Trigger);
        }

        /// <summary>
        /// With notifyCurrentValue the handler is also called at once if the parameter exists.
        /// </summary>
        public void Subscribe(ParameterName name, PropertyChangedEventHandler handler,
            EventType eventType = default(EventType), bool notifyCurrentValue = false)
        {
            lock (values)
            {
                subscriptions.Add(new Subscription { Name = name, EventType = eventType, Handler = handler });
            }
            if (notifyCurrentValue && Contains(name))
            {
                handler(this, new PropertyChangedEventArgs(name.ToString()));
            }
        }

        /// <summary>
        /// Text that is not of the asked kind reads as that kind's default.
        /// </summary>
        private T Read<T>(ParameterName name, Func<object, T> convert)
        {
            object value;
            lock (values)
            {
                values.TryGetValue(name, out value);
            }
            try
            {
                return value == null ? default(T) : convert(value);
            }
            catch (FormatException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Change subscribers hear a write only when it changes the value; trigger subscribers
        /// hear every write.
        /// </summary>
        private void Store(ParameterName name, object value)
        {
            bool changed;
            lock (values)
            {
                changed = !values.TryGetValue(name, out object old) || !Equals(old, value);
                values[name] = value;
            }
            Notify(name, changed ? (EventType?)null : EventType.Trigger);
        }

        /// <summary>
        /// Calls the parameter's subscribers of the given type, or all of them for null.
        /// </summary>
        private void Notify(ParameterName name, EventType? eventType)
        {
            List<Subscription> called;
            lock (values)
            {
                called = subscriptions.FindAll(s => s.Name == name && (eventType == null || s.EventType == eventType));
            }
            foreach (Subscription subscription in called)
            {
                subscription.Handler(this, new PropertyChangedEventArgs(name.ToString()));
            }
        }

        private class Subscription
        {
            public ParameterName Name;
            public EventType EventType;
            public PropertyChangedEventHandler Handler;
        }
    }

    /// <summary>
    /// The parameters shared by every service that is given none of its own.
    /// </summary>
    public static class SimulatorApi
    {
        public static SimulatorParameters Parameters { get; } = new SimulatorParameters();
    }
}
