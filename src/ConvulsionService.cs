/*
 * Connects the simulator's convulsion-related parameters to typed properties, setters and change
 * events. Initialize subscribes a handler for each parameter and only then sets isInitialized;
 * until then every getter returns a fallback (None, 0, Normal or false) without touching the
 * store. Each handler ignores its arguments, re-reads the value through the matching property and
 * raises the typed event, and TriggerEventsWithInitialState calls all handlers directly to push
 * current values to listeners. Eye seizure has no parameter of its own: it is derived from closed
 * eyelids plus a blinking frequency of SevereBlinkingFrequency, and its setter saves and restores
 * the previous pair. Static helpers ask ManikinCapabilitiesModel which choices, ranges and
 * features a manikin supports.
 */
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorApi;
using System;
using System.Collections.Generic;
using SimulatorService.Events;
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace SimulatorService
{
    public class ConvulsionService
    {
        /// <summary>
        /// Blinking frequency that, together with closed eyelids, counts as an eye seizure;
        /// SetIsEyeSeizureActive writes this value and GetEyeSeizureOrDefault compares against it.
        /// </summary>
        private const int SevereBlinkingFrequency = 4;

        private readonly ISimulatorParameters parameters;
        /// <summary>
        /// Set only at the end of Initialize; every getter checks it first so nothing reads the
        /// store before the subscriptions exist.
        /// </summary>
        private bool isInitialized;
        public event EventListener<ConvulsionTypeEnum> ConvulsionTypeChanged;
        public event EventListener<int> TorsoMotionPercentChanged;
        public event EventListener<MuscleToneTypeEnum> MuscleToneTypeChanged;
        public event EventListener<bool> IsHeadLimpActiveChanged;
        public event EventListener<bool> IsHeadSeizureActiveChanged;
        public event EventListener<int> SeizureIntensityPercentChanged;
        public event EventListener<bool> IsEyeSeizureActiveChanged;


        public ConvulsionTypeEnum ConvulsionType { get { return GetConvulsionTypeOrDefault(); } }
        public int TorsoMotionPercent
        {
            get
            {
                if (!isInitialized)
                    return 0;
                // The store holds a double; the cast truncates toward zero, so 37.9 is reported as
                // 37.
                return (int)parameters.ReadDouble(ParameterName.TorsoMotionPercent);
            }
        }
        public MuscleToneTypeEnum MuscleToneType { get { return GetMuscleToneTypeOrDefault(); } }
        public bool IsHeadLimpActive { get { return isInitialized && parameters.ReadBool(ParameterName.HeadLimp); } }
        public bool IsHeadSeizureActive { get { return isInitialized && parameters.ReadBool(ParameterName.HeadSeizure); } }
        public int SeizureIntensityPercent 
        { 
            get
            {
                if (!isInitialized)
                    return 0;
                return parameters.ReadInt(ParameterName.SeizureIntensityPercent);
            }
        }
        public bool IsEyeSeizureActive { get { return GetEyeSeizureOrDefault(); } }

        /// <summary>
        /// Eyelid status and blinking frequency saved by enabling an eye seizure and written back
        /// on disabling; the defaults 2 and Open are what a disable writes if no enable came first.
        /// </summary>
        int storedBlinkingFrequency = 2;
        string storedLidStatus = EyelidStatusEnumToString(EyelidStatusEnum.Open);

        /// <summary>
        /// With no argument the shared SimulatorApi.SimulatorApi.Parameters store is used.
        /// </summary>
        public ConvulsionService(ISimulatorParameters parameters = null)
        {
            this.parameters = parameters ?? SimulatorApi.SimulatorApi.Parameters;
        }
        public void Initialize()
        {
            Subscribe();
            isInitialized = true;
        }

        private void Subscribe()
        {
            parameters.Subscribe(ParameterName.ConvulsionsType, OnConvulsionsTypeChanged);
            parameters.Subscribe(ParameterName.TorsoMotionPercent, OnTorsoMotionPercentChanged);
            parameters.Subscribe(ParameterName.MuscleToneType, OnMuscleToneTypeChanged);
            parameters.Subscribe(ParameterName.HeadLimp, OnHeadLimpChanged);
            parameters.Subscribe(ParameterName.HeadSeizure, OnHeadSeizureChanged);
            parameters.Subscribe(ParameterName.SeizureIntensityPercent, OnSeizureIntensityPercentChanged);
            // Eyelid status and blinking frequency both route to the single eye seizure event,
            // since that state depends on both.
            parameters.Subscribe(ParameterName.EyelidStatus, OnEyeLidStatusChanged);
            parameters.Subscribe(ParameterName.BlinkingFrequenzy, OnBlinkingFrequencyChanged);
        }

        /// <summary>
        /// Passes null sender and args, which the handlers never read; if called before Initialize,
        /// listeners get the fallback values, and the eye seizure event is raised twice, once from
        /// the eyelid handler and once from the blinking handler.
        /// </summary>
        public void TriggerEventsWithInitialState()
        {
            OnConvulsionsTypeChanged(null, null);
            OnTorsoMotionPercentChanged(null, null);
            OnMuscleToneTypeChanged(null, null);
            OnHeadLimpChanged(null, null);
            OnHeadSeizureChanged(null, null);
            OnSeizureIntensityPercentChanged(null, null);
            OnEyeLidStatusChanged(null, null);
            OnBlinkingFrequencyChanged(null, null);
        }

        private void OnConvulsionsTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ConvulsionTypeChanged?.Invoke(ConvulsionType);
        }

        private void OnTorsoMotionPercentChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            TorsoMotionPercentChanged?.Invoke(TorsoMotionPercent);
        }

        private void OnMuscleToneTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            MuscleToneTypeChanged?.Invoke(MuscleToneType);
        }

        private void OnHeadLimpChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            IsHeadLimpActiveChanged?.Invoke(IsHeadLimpActive);
        }

        private void OnHeadSeizureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            IsHeadSeizureActiveChanged?.Invoke(IsHeadSeizureActive);
        }

        private void OnSeizureIntensityPercentChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            SeizureIntensityPercentChanged?.Invoke(SeizureIntensityPercent);
        }

        private void OnEyeLidStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            OnEyeSeizureComponentChanged();
        }

        private void OnBlinkingFrequencyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            OnEyeSeizureComponentChanged();
        }
        /// <summary>
        /// Re-derives the eye seizure state from both underlying parameters on every change, so the
        /// event may repeat an unchanged value.
        /// </summary>
        private void OnEyeSeizureComponentChanged()
        {
            IsEyeSeizureActiveChanged?.Invoke(IsEyeSeizureActive);
        }

        private bool GetEyeSeizureOrDefault()
        {
            if (!isInitialized)
                return false;

            // Eyelid status is stored as text, so it is compared with the string form of Closed.
            bool lidsAreClosed = parameters.ReadString(ParameterName.EyelidStatus) == EyelidStatusEnumToString(EyelidStatusEnum.Closed);
            int blinkingFrequency = parameters.ReadInt(ParameterName.BlinkingFrequenzy);

            // Both conditions are needed: Closed with frequency 4 gives true, while Closed with 2,
            // or Open with 4, gives false.
            return lidsAreClosed && blinkingFrequency == SevereBlinkingFrequency;
        }

        ConvulsionTypeEnum GetConvulsionTypeOrDefault()
        {
            if (!isInitialized)
                return ConvulsionTypeEnum.None;
            // Any text Enum.TryParse rejects, including null or empty, falls back to None rather
            // than throwing.
            if (!Enum.TryParse(parameters.ReadString(ParameterName.ConvulsionsType), out ConvulsionTypeEnum convulsionType))
                convulsionType = ConvulsionTypeEnum.None;

            return convulsionType;
        }

        MuscleToneTypeEnum GetMuscleToneTypeOrDefault()
        {
            if (!isInitialized)
                return MuscleToneTypeEnum.Normal;
            // Unparsable muscle tone text falls back to Normal, the same value returned before
            // initialization.
            if (!Enum.TryParse(parameters.ReadString(ParameterName.MuscleToneType), out MuscleToneTypeEnum muscleToneType))
                muscleToneType = MuscleToneTypeEnum.Normal;

            return muscleToneType;
        }

        /// <summary>
        /// Takes the manikin's choice strings for a response and keeps each one that parses as a
        /// name of T, pairing the original string with the parsed value; choices that do not parse
        /// are dropped, and a null choice list yields an empty list.
        /// </summary>
        static IEnumerable<KeyValuePair<string, T>> GetSupportedEnumTypes<T>(ManikinNameEnum manikin, AllResponsesEnum response) where T : struct
        {
            List<string> choices = ManikinCapabilitiesModel.get()
                .GetChoices(response, manikin);
            if (choices == null)
                return new List<KeyValuePair<string, T>>();

            List<KeyValuePair<string, T>> supportedTypes = new List<KeyValuePair<string, T>>();
            foreach (var type in choices)
            {
                if(Enum.TryParse(type, out T result))
                    supportedTypes.Add(new KeyValuePair<string, T>(type, result));
            }
            return supportedTypes;
        }

        /// <summary>
        /// Looks each choice up in the response's enum map and keeps it only if the mapped text
        /// parses as an int; a choice mapped to "50" yields the pair (choice, 50), while one mapped
        /// to non-numeric text is dropped. A null choice list or map yields an empty list.
        /// </summary>
        static IEnumerable<KeyValuePair<string, int>> GetSupportedMappedValues(ManikinNameEnum manikin, AllResponsesEnum response)
        {
            var model = ManikinCapabilitiesModel.get();
            var choices = model.GetChoices(response, manikin);
            var map = model.GetEnumMap(response, out _, manikin);
            if(choices == null || map == null)
                return new List<KeyValuePair<string, int>>();

            List<KeyValuePair<string, int>> supportedValues = new List<KeyValuePair<string, int>>();
            foreach (var type in choices)
            {
                if (int.TryParse(map.LookUp(type), out int result))
                    supportedValues.Add(new KeyValuePair<string, int>(type, result));
            }
            return supportedValues;
        }

        public static IEnumerable<KeyValuePair<string, ConvulsionTypeEnum>> GetSupportedConvulsionTypes(ManikinNameEnum manikin)
        {
            return GetSupportedEnumTypes<ConvulsionTypeEnum>(manikin, AllResponsesEnum.ConvulsionsType);
        }

        public static IEnumerable<KeyValuePair<string, int>> GetSupportedTorsoMotionValues(ManikinNameEnum manikin)
        {
            return GetSupportedMappedValues(manikin, AllResponsesEnum.TorsoMotionPercent);
        }

        public static IEnumerable<KeyValuePair<string, MuscleToneTypeEnum>> GetSupportedMuscleToneTypes(ManikinNameEnum manikin)
        {
            return GetSupportedEnumTypes<MuscleToneTypeEnum>(manikin, AllResponsesEnum.MuscleToneType);
        }

        public static bool GetIsSeizureIntensityAvailable(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.SeizureIntensityPercent, manikin);
        }

        public static bool GetIsLimpHeadAvailable(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.HeadLimp, manikin);
        }

        public static bool GetIsHeadSeizureAvailable(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.HeadSeizure, manikin);
        }

        /// <summary>
        /// True only when the manikin offers both halves of the derived eye seizure state: a Severe
        /// blinking rate choice and a Closed eyelid choice, the two settings SetIsEyeSeizureActive
        /// writes.
        /// </summary>
        public static bool GetIsEyeSeizureAvailable(ManikinNameEnum manikin)
        {
            var model = ManikinCapabilitiesModel.get();

            bool severeBlinkingSupported = model.HasFeature(AllResponsesEnum.BlinkingFrequenzy, manikin)
                && model.GetEnumChoices(typeof(EyeBlinkRateEnum), AllResponsesEnum.BlinkingFrequenzy, manikin)
                .Contains(EyeBlinkRateEnum.Severe);

            bool closableEyelidsSupported = model.HasFeature(AllResponsesEnum.EyelidStatus, manikin)
                && model.GetEnumChoices(typeof(EyelidStatusEnum), AllResponsesEnum.EyelidStatus, manikin)
                .Contains(EyelidStatusEnum.Closed);

            return severeBlinkingSupported && closableEyelidsSupported;
        }

        public static (int min, int max) GetSeizureIntensityRange(ManikinNameEnum manikin)
        {
            var range = ManikinCapabilitiesModel.get().GetRange(AllResponsesEnum.SeizureIntensityPercent, manikin: manikin);
            // The range bounds are cast to int, dropping any fractional part.
            return ((int)range.Min, (int)range.Max);
        }

        /// <summary>
        /// Enabling reads the current eyelid status and blinking frequency before overwriting them
        /// with Closed and SevereBlinkingFrequency; disabling writes the saved pair back. Each
        /// enable overwrites the saved pair, so a disable restores whatever the most recent enable
        /// read.
        /// </summary>
        public void SetIsEyeSeizureActive(bool enabled)
        {
            if (enabled)
            {
                storedLidStatus = parameters.ReadString(ParameterName.EyelidStatus);
                storedBlinkingFrequency = parameters.ReadInt(ParameterName.BlinkingFrequenzy);

                parameters.Write(ParameterName.EyelidStatus, EyelidStatusEnumToString(EyelidStatusEnum.Closed));
                parameters.Write(ParameterName.BlinkingFrequenzy, SevereBlinkingFrequency);
            }
            else
            {
                parameters.Write(ParameterName.EyelidStatus, storedLidStatus);
                parameters.Write(ParameterName.BlinkingFrequenzy, storedBlinkingFrequency);
            }
        }

        public void SetConvulsionType(ConvulsionTypeEnum type)
        {
            // Stored as the enum name, which is the form GetConvulsionTypeOrDefault parses back.
            parameters.Write(ParameterName.ConvulsionsType, type.ToString());
        }

        public void SetMuscleToneType(MuscleToneTypeEnum type)
        {
            parameters.Write(ParameterName.MuscleToneType, type.ToString());
        }

        public void SetIsHeadLimpActive(bool enabled)
        {
            parameters.Write(ParameterName.HeadLimp, enabled);
        }

        public void SetIsHeadSeizureActive(bool enabled)
        {
            parameters.Write(ParameterName.HeadSeizure, enabled);
        }

        public void SetSeizureIntensityPercent(int percent)
        {
            parameters.Write(ParameterName.SeizureIntensityPercent, percent);
        }

        public void SetTorsoMotionPercent(int percent)
        {
            // Written as a double to match the ReadDouble in TorsoMotionPercent.
            parameters.Write(ParameterName.TorsoMotionPercent, (double)percent);
        }
    }
}
