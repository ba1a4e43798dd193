/*
 * Wraps the simulator parameter store for peripheral pulses, pulse silencing, pulse rules and
 * capillary refill time. Twelve pulse sites each have a plain and a Limited parameter, both stored
 * as strings. The setters convert PulseEnum values with PulseEnumToString, and SetAllPulses writes
 * only the plain set. After Initialize, a change to any of the twenty-four pulse parameters
 * rereads both sets and raises PulsesChanged with both snapshots, while silence, rules and
 * capillary refill each map to their own event. TriggerEventsWithInitialState and the Refresh
 * methods publish current values on demand and differ in the sender and args they pass.
 */
using System;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorApi;
using SimulatorService.Events;
using SimulatorService.EventArgTypes;
using SimulatorService.Circulation;

namespace SimulatorService
{
    /// <summary>
    /// Service handling capillary refill time and pulses
    /// </summary>
    public class CirculationService
    {
        /// <summary>
        /// Single store for reads, writes and subscriptions; when the constructor receives none, it
        /// falls back to the global API instance.
        /// </summary>
        private readonly ISimulatorParameters _params;


        /// <summary>
        /// The first PulseEventArgs holds the plain pulse values and the second holds the Limited
        /// ones, both reread from the store when the event fires.
        /// </summary>
        public event EventListener<object, PulseEventArgs, PulseEventArgs> PulsesChanged;

        public event EventListener<object, CapillaryRefillTimeEventArgs> CapillaryRefillChanged;
        /// <summary>
        /// The silence and rules events carry only the current bool, with no sender.
        /// </summary>
        public event EventListener<bool> SilencePulsesUpdate;
        public event EventListener<bool> PulseRulesUpdate;


        #region get params

        #region pulses
        /// <summary>
        /// Pulse properties return the stored strings and read the store on each access, caching
        /// nothing.
        /// </summary>
        public string PulseCentral => _params.ReadString(ParameterName.PulseCentral);
        public string PulseRightLeg => _params.ReadString(ParameterName.PulseRightLeg);
        public string PulseLeftLeg => _params.ReadString(ParameterName.PulseLeftLeg);
        public string PulseRightFoot => _params.ReadString(ParameterName.PulseRightFoot);
        public string PulseLeftFoot => _params.ReadString(ParameterName.PulseLeftFoot);
        public string PulseRightArm => _params.ReadString(ParameterName.PulseRightArm);

        public string PulseLeftArm => _params.ReadString(ParameterName.PulseLeftArm);
        public string PulseRightHand => _params.ReadString(ParameterName.PulseRightHand);
        public string PulseLeftHand => _params.ReadString(ParameterName.PulseLeftHand);
        public string PulseFemoral => _params.ReadString(ParameterName.PulseFemoral);
        public string PulseNeck => _params.ReadString(ParameterName.PulseNeck);
        public string PulseUmbilical => _params.ReadString(ParameterName.PulseUmbilical);

        #endregion

        #region limitedpulses
        /// <summary>
        /// Limited counterparts for the same twelve sites; no setter in this class names them
        /// directly, and they are read and subscribed here.
        /// </summary>
        public string PulseCentralLimited => _params.ReadString(ParameterName.PulseCentralLimited);
        public string PulseRightLegLimited => _params.ReadString(ParameterName.PulseRightLegLimited);
        public string PulseLeftLegLimited => _params.ReadString(ParameterName.PulseLeftLegLimited);
        public string PulseRightFootLimited => _params.ReadString(ParameterName.PulseRightFootLimited);
        public string PulseLeftFootLimited => _params.ReadString(ParameterName.PulseLeftFootLimited);
        public string PulseRightArmLimited => _params.ReadString(ParameterName.PulseRightArmLimited);

        public string PulseLeftArmLimited => _params.ReadString(ParameterName.PulseLeftArmLimited);
        public string PulseRightHandLimited => _params.ReadString(ParameterName.PulseRightHandLimited);
        public string PulseLeftHandLimited => _params.ReadString(ParameterName.PulseLeftHandLimited);
        public string PulseFemoralLimited => _params.ReadString(ParameterName.PulseFemoralLimited);
        public string PulseNeckLimited => _params.ReadString(ParameterName.PulseNeckLimited);
        public string PulseUmbilicalLimited => _params.ReadString(ParameterName.PulseUmbilicalLimited);
        #endregion

        public bool PulseSilence => _params.ReadBool(ParameterName.PulseSilence);

        public bool PulseRulesEnabled => _params.ReadBool(ParameterName.PulseRulesEnabled);

        public bool CapillaryRefillTimeEnabled => _params.ReadBool(ParameterName.CapillaryRefillTimeEnabled);
        /// <summary>
        /// Capillary refill times are doubles, read from parameters whose names mark them as
        /// seconds.
        /// </summary>
        public double CapillaryRefillTimeSternum => _params.ReadDouble(ParameterName.CapillaryRefillTimeSternumSeconds);
        public double CapillaryRefillTimeLeftHand =>
            _params.ReadDouble(ParameterName.CapillaryRefillTimeLeftHandSeconds);

        #endregion

        public CirculationService(ISimulatorParameters parameters = null)
        {
            _params = parameters ?? SimulatorApi.SimulatorApi.Parameters;
        }

        /// <summary>
        /// Must run before parameter changes can reach any event, because construction alone
        /// subscribes nothing.
        /// </summary>
        public void Initialize()
        {
            Subscribe();
        }

        private void Subscribe()
        {
            #region pulse
            // Both the plain and the limited pulse parameters feed OnPulsesChanged, so one change
            // at any site republishes both complete sets.
            _params.Subscribe(ParameterName.PulseCentral, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightLeg, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftLeg, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightFoot, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftFoot, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightArm, OnPulsesChanged);

            _params.Subscribe(ParameterName.PulseLeftArm, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightHand, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftHand, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseFemoral, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseNeck, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseUmbilical, OnPulsesChanged);
            #endregion

            #region limitedpulses
            _params.Subscribe(ParameterName.PulseCentralLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightLegLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftLegLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightFootLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftFootLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightArmLimited, OnPulsesChanged);

            _params.Subscribe(ParameterName.PulseLeftArmLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseRightHandLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseLeftHandLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseFemoralLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseNeckLimited, OnPulsesChanged);
            _params.Subscribe(ParameterName.PulseUmbilicalLimited, OnPulsesChanged);
            #endregion

            _params.Subscribe(ParameterName.PulseSilence, OnSilencePulsesChanged);

            _params.Subscribe(ParameterName.PulseRulesEnabled, OnPulseRulesChanged);

            // All three capillary refill parameters share one handler, which sends the enabled
            // flag and both times together.
            _params.Subscribe(ParameterName.CapillaryRefillTimeEnabled, OnCapillaryRefillChanged);
            _params.Subscribe(ParameterName.CapillaryRefillTimeSternumSeconds, OnCapillaryRefillChanged);
            _params.Subscribe(ParameterName.CapillaryRefillTimeLeftHandSeconds, OnCapillaryRefillChanged);
        }

        /// <summary>
        /// Each capillary refill setter writes exactly one parameter; once subscribed, a changed
        /// value returns through CapillaryRefillChanged together with the other two.
        /// </summary>
        public void SetCapillaryRefillTimeEnabled(bool enabled)
        {
            _params.Write(ParameterName.CapillaryRefillTimeEnabled, enabled);
        }

        public void SetCapillaryRefillTimeSternum(double sternumSeconds)
        {
            _params.Write(ParameterName.CapillaryRefillTimeSternumSeconds, sternumSeconds);
        }

        public void SetCapillaryRefillTimeLeftHand(double leftHandSeconds)
        {
            _params.Write(ParameterName.CapillaryRefillTimeLeftHandSeconds, leftHandSeconds);
        }

        /// <summary>
        /// CirculationHelpers.GetPulseParamNameFromAllResponsesEnum supplies the parameter name, so
        /// that mapping decides which site is written. The value is stored as its PulseEnumToString
        /// text.
        /// </summary>
        public void SetPulseVariable(AllResponsesEnum pulseId, PulseEnum pulseValue)
        {
            var pulseParameterName = CirculationHelpers.GetPulseParamNameFromAllResponsesEnum(pulseId);
            _params.Write(pulseParameterName, pulseValue.PulseEnumToString());
        }

        /// <summary>
        /// Writes the twelve plain pulse parameters one at a time and leaves the Limited parameters
        /// untouched.
        /// </summary>
        public void SetAllPulses(PulseEventArgs pulses)
        {
            _params.Write(ParameterName.PulseCentral, pulses.PulseCentral.PulseEnumToString());
            _params.Write(ParameterName.PulseNeck, pulses.PulseNeck.PulseEnumToString());
            _params.Write(ParameterName.PulseFemoral, pulses.PulseFemoral.PulseEnumToString());
            _params.Write(ParameterName.PulseLeftLeg, pulses.PulseLeftLeg.PulseEnumToString());
            _params.Write(ParameterName.PulseRightLeg, pulses.PulseRightLeg.PulseEnumToString());
            _params.Write(ParameterName.PulseLeftFoot, pulses.PulseLeftFoot.PulseEnumToString());
            _params.Write(ParameterName.PulseRightFoot, pulses.PulseRightFoot.PulseEnumToString());
            _params.Write(ParameterName.PulseLeftArm, pulses.PulseLeftArm.PulseEnumToString());
            _params.Write(ParameterName.PulseRightArm, pulses.PulseRightArm.PulseEnumToString());
            _params.Write(ParameterName.PulseLeftHand, pulses.PulseLeftHand.PulseEnumToString());
            _params.Write(ParameterName.PulseRightHand, pulses.PulseRightHand.PulseEnumToString());
            _params.Write(ParameterName.PulseUmbilical, pulses.PulseUmbilical.PulseEnumToString());
        }

        public void SetSilencePulses(bool silence)
        {
            _params.Write(ParameterName.PulseSilence, silence);
        }

        public void SetPulseRulesEnabled(bool enableRules)
        {
            _params.Write(ParameterName.PulseRulesEnabled, enableRules);
        }
        
        /// <summary>
        /// Ignores the event args but passes the sender through, which is null when the call comes
        /// from RefreshPulses.
        /// </summary>
        private void OnPulsesChanged(object sender, EventArgs e)
        {
            PulsesChanged?.Invoke(sender, GetCurrentPulses(), GetCurrentAdjustedPulses());
        }

        /// <summary>
        /// Rebuilds all three refill values regardless of which parameter triggered the call.
        /// </summary>
        private void OnCapillaryRefillChanged(object sender, EventArgs e)
        {
            CapillaryRefillChanged?.Invoke(sender, GetCapillaryRefillValuesFromServer());
        }
        
        /// <summary>
        /// Reads PulseSilence when the event fires instead of using the incoming args.
        /// </summary>
        private void OnSilencePulsesChanged(object sender, EventArgs e)
        {
            SilencePulsesUpdate?.Invoke(PulseSilence);
        }

        private void OnPulseRulesChanged(object sender, EventArgs e)
        {
            PulseRulesUpdate?.Invoke(PulseRulesEnabled);
        }

        /// <summary>
        /// The DataHub doesn't inform the client if no value is changed on subscription.
        /// In this case the client needs to manually trigger the events with the initial state.
        /// </summary>
        public void TriggerEventsWithInitialState()
        {
            // Publishes pulses, capillary refill, silence and rules in that order, each with this
            // as the sender.
            OnPulsesChanged(this, EventArgs.Empty);
            OnCapillaryRefillChanged(this, EventArgs.Empty);
            OnSilencePulsesChanged(this, EventArgs.Empty);
            OnPulseRulesChanged(this, EventArgs.Empty);
        }

        public void RefreshPulses()
        {
            // Unlike TriggerEventsWithInitialState, the Refresh methods pass a null sender and
            // null args. The handlers ignore the args, but PulsesChanged and
            // CapillaryRefillChanged listeners receive the null sender.
            OnPulsesChanged(null, null);
        }

        public void RefreshCapillaryRefillTime()
        {
            OnCapillaryRefillChanged(null, null);
        }

        public void RefreshSilencePulses()
        {
            OnSilencePulsesChanged(null, null);
        }

        public void RefreshPulseRulesEnabled()
        {
            OnPulseRulesChanged(null, null);
        }

        private PulseEventArgs GetCurrentPulses()
        {
            // Argument order is Central, Neck, Femoral, then legs, feet, arms and hands with left
            // before right, then Umbilical. This differs from the property declaration order and
            // must match the PulseEventArgs constructor.
            return new PulseEventArgs(PulseCentral, PulseNeck, PulseFemoral, PulseLeftLeg, PulseRightLeg, PulseLeftFoot,
                PulseRightFoot, PulseLeftArm, PulseRightArm, PulseLeftHand, PulseRightHand, PulseUmbilical);
                
        }
        
        private PulseEventArgs GetCurrentAdjustedPulses()
        {
            // Uses the same argument order as GetCurrentPulses, with the Limited properties.
            return new PulseEventArgs(PulseCentralLimited, PulseNeckLimited, PulseFemoralLimited, PulseLeftLegLimited, PulseRightLegLimited, PulseLeftFootLimited,
                PulseRightFootLimited, PulseLeftArmLimited, PulseRightArmLimited, PulseLeftHandLimited, PulseRightHandLimited, PulseUmbilicalLimited);

        }

        private CapillaryRefillTimeEventArgs GetCapillaryRefillValuesFromServer()
        {
            // Passes the enabled flag, sternum seconds and left-hand seconds in the order the
            // CapillaryRefillTimeEventArgs constructor takes them.
            return new CapillaryRefillTimeEventArgs(CapillaryRefillTimeEnabled, CapillaryRefillTimeSternum,
                CapillaryRefillTimeLeftHand);
        }
    }
}
