/*
 * Wraps the simulator parameter store for bleeding. Its properties read port settings, the uterus
 * bleeding rate, blood loss and tank volumes directly from the store, and its setters write them
 * back. After Initialize, a change to any of these parameters becomes a BleedingChanged event
 * carrying a complete snapshot rebuilt by GetCurrentBleedingValues. The rate factor has its own
 * BleedingRateFactorChanged event. TriggerEventsWithInitialState and the Refresh methods push the
 * current state to listeners without any parameter changing.
 */
using System;
using SimulatorApi;
using SimulatorService.Events;
using SimulatorService.EventArgTypes;

namespace SimulatorService
{
    /// <summary>
    /// Service handling bleeding and blood loss
    /// </summary>
    public class BleedingService
    {
        /// <summary>
        /// Single store for all reads, writes and subscriptions, set once in the constructor. When
        /// no store is passed in, it is the global SimulatorApi.SimulatorApi.Parameters instance,
        /// so writes made here go to that shared instance.
        /// </summary>
        private readonly ISimulatorParameters _params;

        /// <summary>
        /// Raised with a full BleedingEventArgs snapshot when any subscribed bleeding parameter
        /// other than the rate factor changes, or when a refresh is requested.
        /// </summary>
        public event EventListener<object, BleedingEventArgs> BleedingChanged;
        /// <summary>
        /// Carries the rate factor, which is read as an int and widened to long.
        /// </summary>
        public event EventListener<object, long> BleedingRateFactorChanged;

        #region get params

        /// <summary>
        /// Each property below reads the store on every access and caches nothing, so two reads can
        /// differ if the store changes in between.
        /// </summary>
        public int BleedingLowerPortRatePercent => _params.ReadInt(ParameterName.BleedingLowerPortValue);
        public bool BleedingLowerPortEnabled => _params.ReadBool(ParameterName.BleedingLowerPortEnabled);
        /// <summary>
        /// Holds the raw type string; GetCurrentBleedingValues turns it into a venous flag with
        /// BleedingEventArgs.BleedingTypeStringToIsVenous.
        /// </summary>
        public string BleedingLowerPortBleedingType => _params.ReadString(ParameterName.BleedingLowerPortBleedingType);

        public int BleedingUpperPortRatePercent => _params.ReadInt(ParameterName.BleedingUpperPortValue);
        public bool BleedingUpperPortEnabled => _params.ReadBool(ParameterName.BleedingUpperPortEnabled);
        public string BleedingUpperPortBleedingType => _params.ReadString(ParameterName.BleedingUpperPortBleedingType);

        public int BleedingUterusBleedingRateMlPerMin =>
            _params.ReadInt(ParameterName.BleedingUterusBleedingMlPerMinute);
        public int BleedingAccumulatedBloodLossMl => _params.ReadInt(ParameterName.BleedingBloodLossMl);
        public int BleedingBloodTankLossMl => _params.ReadInt(ParameterName.BleedingBloodTankLossMl);
        public int BleedingFilledBloodTankVolumeMl => _params.ReadInt(ParameterName.BleedingFilledBloodTankVolumeMl);
        public int BleedingMeasuredBloodFlow => _params.ReadInt(ParameterName.BleedingMeasuredBloodFlow);

        /// <summary>
        /// Only OnBleedingRateFactorChanged reads this; it is not part of the BleedingChanged
        /// snapshot.
        /// </summary>
        public int BleedingRateHardwareFactor => _params.ReadInt(ParameterName.BleedingRateFactor);
        public bool HasBleeding => _params.ReadBool(ParameterName.HasBleeding);

        #endregion


        /// <summary>
        /// Passing no store falls back to the global API instance.
        /// </summary>
        public BleedingService(ISimulatorParameters parameters = null)
        {
            _params = parameters ?? SimulatorApi.SimulatorApi.Parameters;
        }

        /// <summary>
        /// Must be called before any parameter change can reach the events, because the constructor
        /// subscribes nothing.
        /// </summary>
        public void Initialize()
        {
            Subscribe();
        }


        /// <summary>
        /// Routes every bleeding parameter except BleedingRateFactor to OnBleedingChanged, so a
        /// change to any one of them republishes the whole snapshot.
        /// </summary>
        private void Subscribe()
        {
            _params.Subscribe(ParameterName.BleedingLowerPortValue, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingLowerPortEnabled, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingLowerPortBleedingType, OnBleedingChanged);

            _params.Subscribe(ParameterName.BleedingUpperPortValue, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingUpperPortEnabled, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingUpperPortBleedingType, OnBleedingChanged);

            // Uses the longer Subscribe overload with a default EventType and a true flag, unlike
            // every other subscription here.
            _params.Subscribe(ParameterName.BleedingUterusBleedingMlPerMinute, OnBleedingChanged, default(EventType), true);

            _params.Subscribe(ParameterName.BleedingBloodLossMl, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingBloodTankLossMl, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingFilledBloodTankVolumeMl, OnBleedingChanged);
            _params.Subscribe(ParameterName.BleedingMeasuredBloodFlow, OnBleedingChanged);

            _params.Subscribe(ParameterName.BleedingRateFactor, OnBleedingRateFactorChanged);

            _params.Subscribe(ParameterName.HasBleeding, OnBleedingChanged);
        }

        /// <summary>
        /// Reset the volume of the blood to the filled blood tank volume.
        /// </summary>
        public void ResetBloodVolume()
        {
            // If the store does not define ResetBloodVolume, the call does nothing and raises no
            // error.
            if (_params.Contains(ParameterName.ResetBloodVolume))
            {
                _params.TriggerEvent(ParameterName.ResetBloodVolume);
            }
        }

        /// <summary>
        /// Performs a partial update: each argument left null keeps its current parameter value, so
        /// SetBleedingValues(hasBleeding: true) writes only HasBleeding. Venous flags are stored as
        /// bleeding-type strings rather than bools.
        /// </summary>
        public void SetBleedingValues(bool? lowerPortEnabled = null,
                                      bool? upperPortEnabled = null,
                                      int? lowerPortValue = null,
                                      int? upperPortValue = null,
                                      bool? lowerPortIsVenous = null,
                                      bool? upperPortIsVenous = null,
                                      int? bloodFlow = null,
                                      bool? hasBleeding = null,
                                      int? uterusBleedingMlPerMin = null,
                                      int? bloodLossMl = null,
                                      int? bloodTankLossMl = null,
                                      int? bloodTankStartVolumeMl = null)
        {
            if (lowerPortEnabled.HasValue)
            {
                _params.Write(ParameterName.BleedingLowerPortEnabled, (bool) lowerPortEnabled);
            }

            if (upperPortEnabled.HasValue)
            {
                _params.Write(ParameterName.BleedingUpperPortEnabled, (bool) upperPortEnabled);
            }

            if (lowerPortValue.HasValue)
            {
                _params.Write(ParameterName.BleedingLowerPortValue, lowerPortValue.Value);
            }

            if (upperPortValue.HasValue)
            {
                _params.Write(ParameterName.BleedingUpperPortValue, upperPortValue.Value);
            }

            if (lowerPortIsVenous.HasValue)
            {
                // IsVenousToBleedingType converts the flag here, and GetCurrentBleedingValues
                // applies BleedingTypeStringToIsVenous on read, so the two conversions must stay
                // in step for the flag to round-trip.
                _params.Write(ParameterName.BleedingLowerPortBleedingType,
                    BleedingEventArgs.IsVenousToBleedingType((bool) lowerPortIsVenous));
            }

            if (upperPortIsVenous.HasValue)
            {
                _params.Write(ParameterName.BleedingUpperPortBleedingType,
                    BleedingEventArgs.IsVenousToBleedingType((bool) upperPortIsVenous));
            }

            if (bloodFlow.HasValue)
            {
                _params.Write(ParameterName.BleedingMeasuredBloodFlow, bloodFlow.Value);
            }

            if (hasBleeding.HasValue)
            {
                _params.Write(ParameterName.HasBleeding, (bool) hasBleeding);
            }

            if (uterusBleedingMlPerMin.HasValue)
            {
                _params.Write(ParameterName.BleedingUterusBleedingMlPerMinute, uterusBleedingMlPerMin.Value);
            }

            if (bloodLossMl.HasValue)
            {
                _params.Write(ParameterName.BleedingBloodLossMl, bloodLossMl.Value);
            }

            if (bloodTankLossMl.HasValue)
            {
                _params.Write(ParameterName.BleedingBloodTankLossMl, bloodTankLossMl.Value);
            }

            if (bloodTankStartVolumeMl.HasValue)
            {
                _params.Write(ParameterName.BleedingFilledBloodTankVolumeMl, bloodTankStartVolumeMl.Value);
            }
        }

        /// <summary>
        /// Once Initialize has subscribed the parameter, a changed value comes back to listeners
        /// through BleedingRateFactorChanged.
        /// </summary>
        public void SetBleedingRateHardwareFactor(int factor)
        {
            _params.Write(ParameterName.BleedingRateFactor, factor);
        }

        /// <summary>
        /// Ignores the incoming args and rebuilds the complete state, so listeners never need to
        /// know which parameter changed. With no listeners, the null-conditional invoke does
        /// nothing.
        /// </summary>
        private void OnBleedingChanged(object sender, EventArgs args)
        {
            BleedingChanged?.Invoke(sender, GetCurrentBleedingValues());
        }

        private void OnBleedingRateFactorChanged(object sender, EventArgs args)
        {
            BleedingRateFactorChanged?.Invoke(sender, BleedingRateHardwareFactor);
        }

        /// <summary>
        /// The DataHub doesn't inform the client if no value is changed on subscription.
        /// In this case the client needs to manually trigger the events with the initial state.
        /// </summary>
        public void TriggerEventsWithInitialState()
        {
            // Publishes bleeding values before the rate factor.
            RefreshBleedingValues();
            RefreshBleedingRateFactor();
        }

        public void RefreshBleedingValues()
        {
            // Passes this as the sender with empty args.
            OnBleedingChanged(this, EventArgs.Empty);
        }

        public void RefreshBleedingRateFactor()
        {
            OnBleedingRateFactorChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Argument order must match the BleedingEventArgs constructor: both enabled flags, both
        /// rate percents, both venous flags, measured flow, HasBleeding, uterus rate, accumulated
        /// loss, tank loss and filled tank volume.
        /// </summary>
        private BleedingEventArgs GetCurrentBleedingValues()
        {
            return new BleedingEventArgs(BleedingLowerPortEnabled, BleedingUpperPortEnabled,
                BleedingLowerPortRatePercent, BleedingUpperPortRatePercent,
                BleedingEventArgs.BleedingTypeStringToIsVenous(BleedingLowerPortBleedingType),
                BleedingEventArgs.BleedingTypeStringToIsVenous(BleedingUpperPortBleedingType), BleedingMeasuredBloodFlow,
                HasBleeding, BleedingUterusBleedingRateMlPerMin, BleedingAccumulatedBloodLossMl,
                BleedingBloodTankLossMl, BleedingFilledBloodTankVolumeMl);
        }
    }
}
