/*
 * Connects the shared simulator parameter store to airway and breathing listeners such as UI
 * panels. Properties read and write named parameters directly. Subscribe hooks parameter-change
 * and trigger callbacks, and each callback re-reads the current values and raises a matching C#
 * event; most of them catch listener exceptions and report them to ClientWarningManager.
 * SetupParameters is the entry point: it creates the one-second assisted-ventilation timer,
 * subscribes, records the manikin type, then pushes current values through the callbacks so
 * listeners start in sync. Lung volumes become animation frame numbers, ventilation volume
 * crossing a threshold drives bag-mask running notices, and static range lists map compliance and
 * resistance between UI indexes and values.
 */
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using ZalrevelUtil;
using NetClientLib;
using NetDataLib;
using SimulatorApi;
using SimulatorService.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace SimulatorService
{
    //===================================================================================================
    public class AirwayService
    {

        //===================================================================================================
        // Enumerations
        //===================================================================================================
        /// <summary>
        /// Types of presets that comes from the doctor service
        /// </summary>
        public enum AirwayPresetEnum
        {
            /// <summary>
            /// presetSelectionChanged casts the integer preset parameter straight to this enum, so
            /// member order from 0 upward must stay aligned with the integers that parameter
            /// carries; inserting or reordering a member shifts the meaning of every preset after
            /// it.
            /// </summary>
            Custom = 0, // User has changed something
            Normal,
            CannotIntubate,
            CannotIntubateOrVentilate,
            PneumothoraxWithResistance,
            PneumothoraxWithResistanceLeft,
            PneumothoraxWithResistanceRight,
        };


        //===================================================================================================
        // Properties and events
        //===================================================================================================
        #region Properties

        
        #endregion Properties
        #region Change events
        /// <summary>
        /// Called when airway issue param changes.
        /// </summary>
        public event EventListener<AirwayIssueArgs> AirwayIssueChange;

        /// <summary>
        /// LungRecruitmentChangedFromServer raises this with the phase 1 minimum count, and
        /// LungRecruitment2Change carries the phase 2 count. Both are raised once during
        /// SetupParameters and again whenever their parameter changes.
        /// </summary>
        public event EventListener<int> LungRecruitmentChange;
        public event EventListener<int> LungRecruitment2Change;
        /// <summary>
        /// Called when lung recruitement flag changes.
        /// </summary>
        public event EventListener<bool> LungRecruitmentFlagChange;

        /// <summary>
        /// Called when resistance or compliance params change.
        /// </summary>
        public event EventListener<int, int, int> ResistanceComplianceChange;

        /// <summary>
        /// Called when airway obstruction or resistance params change.
        /// </summary>
        public event EventListener<double, double> ObstructionResistanceChange;

        /// <summary>
        /// Called when breath animation step change.
        /// </summary>
        public event EventListener<int> BreathAnimationStepChange;

        /// <summary>
        /// Called when breath animation step change.
        /// </summary>
        public event EventListener<int> VentilationAnimationStepChange;

        /// <summary>
        /// Called when stomach decompression param changes.
        /// </summary>
        public event EventListener<double> StomachDistentionChange;

        /// <summary>
        /// Called when stomach inflation detection param changes.
        /// </summary>
        public event EventListener<bool> StomachInflationDetectedChange;

        /// <summary>
        /// Called when right stem intubation detection param changes.
        /// </summary>
        public event EventListener<bool> RightStemIntubationDetectedChange;

        /// <summary>
        /// Called when bag-mask ventilation param changes.
        /// </summary>
        public event EventListener<bool> BagMaskVentilationRunningChange;

        /// <summary>
        /// Called when respiration rate changes.
        /// </summary>
        public event EventListener<double> RespRateChange;

        /// <summary>
        /// Called when airway flow changes.
        /// </summary>
        public event EventListener<bool> AirFlowBlockedChanged;

        /// <summary>
        /// Called when stoma param is changed.
        /// </summary>
        public event EventListener<int> StomaChanged;

        /// <summary>
        /// Called when a new session is requested.
        /// </summary>
        public event EventListener PrepareForNewSessionChangedEvent;

        /// <summary>
        /// Called when the say-phrase "Cant Ventilate" is changed.
        /// </summary>
        public event EventListener CantVentilateDocFired;

        /// <summary>
        /// Called when the say-phrase "Cant Intubate" is changed.
        /// </summary>
        public event EventListener CantIntubateDocFired;

        /// <summary>
        /// Called when the say-phrase "Pneumothorax With Tesistance" is changed.
        /// </summary>
        public event EventListener PneumothoraxWithResistanceDocFired;

        /// <summary>
        /// Called when the say-phrase "Left Side Pneumothorax With Tesistance" is changed.
        /// </summary>
        public event EventListener PneumothoraxWithResistanceLeftDocFired;

        /// <summary>
        /// Called when the say-phrase "Right Side Pneumothorax With Tesistance" is changed.
        /// </summary>
        public event EventListener PneumothoraxWithResistanceRightDocFired;

        /// <summary>
        /// Called when the say-phrase "ResetAll" is changed.
        /// </summary>
        public event EventListener ResetAllDocFired;

        /// <summary>
        /// Called when breathing pattern changes
        /// </summary>
        public event EventListener BreathingPatternChange;

        /// <summary>
        /// Called when chest rise changes
        /// </summary>
        public event EventListener ChestRiseChange;

        /// <summary>
        /// Called when CO2 exhalation param changes.
        /// </summary>
        public event EventListener<bool> CO2ExhalationChange;

        /// <summary>
        /// Called when tongue fallback param changes.
        /// </summary>
        public event EventListener<bool> tongueFallbackChangedEvent;

        /// <summary>
        /// Called when preset (cant intubate, or ventilate) is changed.
        /// </summary>
        public event EventListener<AirwayService.AirwayPresetEnum> presetChangedEvent;

        /// <summary>
        /// Called when stomach distention enabled flag changes
        /// </summary>
        public event EventListener<bool> stomachDistentionEnabledChangedEvent;

        /// <summary>
        /// Called when release air button is clicked
        /// </summary>
        public event EventListener stomachDistentionReleaseAirEvent;

        /// <summary>
        /// Called one time per second when fill air button is clicked
        /// </summary>
        public event EventListener stomachDistentionFillAirEvent;
        #endregion Change events
        #region Invokers

        /// <summary>
        /// Trigger logic/view updates based on a new breath animation step.
        /// </summary>
        /// <param name="currentStep">the current step</param>
        protected void OnBreathAnimationStepChange(int currentStep)
        {
            // Invokers check for subscribers first, then call them inside a try. A multicast
            // delegate stops at the first subscriber that throws, so later subscribers miss that
            // update, but the exception is reported rather than passed back into the parameter
            // callback.
            if (BreathAnimationStepChange != null)
            {
                try
                {
                    BreathAnimationStepChange(currentStep);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Same guarded pattern as OnBreathAnimationStepChange, applied to the ventilation
        /// animation event.
        /// </summary>
        protected void OnVentilationAnimationStepChange(int currentStep)
        {
            if (VentilationAnimationStepChange != null)
            {
                try
                {
                    VentilationAnimationStepChange(currentStep);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Notify registered observers likely from a new bag-mask ventilation module state.
        /// </summary>
        protected void OnBagMaskVentilationRunningChange()
        {
            // Passes BagMaskVentilationRunningParam, which is derived from the direction
            // parameter. VentilationVolumeChanged and the timer tick raise the same event with the
            // volume-threshold flag hasAssistedVentilation instead, so the two sources can
            // disagree at a given moment.
            if (BagMaskVentilationRunningChange != null)
            {
                try
                {
                    BagMaskVentilationRunningChange(BagMaskVentilationRunningParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Fired when _ScenarioStartedDoc changes
        /// </summary>
        protected void ScenarioStartedDocChanged(object sender, EventArgs args)
        {
            // Only a ScenarioStarted value of false raises the new-session event. A change to true
            // is ignored here, so listeners prepare for a new session when the scenario stops, not
            // when it starts.
            if (PrepareForNewSessionChangedEvent!=null && ScenarioStartedDoc==false )
            {
                try
                {
                    PrepareForNewSessionChangedEvent();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        #endregion Invokers

        #region Params
        /// <summary>
        /// Reads and writes go straight to the shared parameter store with nothing cached in this
        /// class, so every get reflects the store's current value. Each setter is a single write.
        /// </summary>
        public int LungRecruitmentParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase1);
            }
            set
            {
                _params.Write(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase1, value);
            }
        }

        public int LungRecruitmentParam2
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase2);
            }
            set
            {
                _params.Write(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase2, value);
            }
        }


        /// <summary>
        /// Boolean that enables lung recruitment, forwarded through LungRecruitmentFlagChange. The
        /// two integer properties above carry the per-phase breath counts.
        /// </summary>
        public bool LungRecruitmentFlag
        {
            get
            {
                return _params.ReadBool(ParameterName.LungRecruitmentBool);
            }
            set
            {
                _params.Write(ParameterName.LungRecruitmentBool, value);
            }
        }
        

        /// <summary>
        /// Compliance and the two resistance percentages share one change callback,
        /// ResistanceComplianceChangedFromServer, which re-reads all three whenever any one of them
        /// changes.
        /// </summary>
        public int ComplianceParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayLungCompliancePercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayLungCompliancePercent, value);
            }
        }

        public int ResistanceLeftParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayLungResistanceLeftPercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayLungResistanceLeftPercent, value);
            }
        }

        public int ResistanceRightParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayLungResistanceRightPercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayLungResistanceRightPercent, value);
            }
        }

        /// <summary>
        /// Both pneumothorax parameters are handled as strings, unlike the integer percentages
        /// around them, and are passed unchanged into AirwayIssueArgs.
        /// </summary>
        public string PneumothoraxLeftParam
        {
            get
            {
                return _params.ReadString(ParameterName.AirwayPneumothoraxLeftVer2);
            }
            set
            {
                _params.Write(ParameterName.AirwayPneumothoraxLeftVer2, value);
            }
        }

        public string PneumothoraxRightParam
        {
            get
            {
                return _params.ReadString(ParameterName.AirwayPneumothoraxRightVer2);
            }
            set
            {
                _params.Write(ParameterName.AirwayPneumothoraxRightVer2, value);
            }
        }

        public int LaryngospasmParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayLaryngospasmPercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayLaryngospasmPercent, value);
            }
        }

        public bool PharyngObstructParam
        {
            get
            {
                return _params.ReadBool(ParameterName.AirwayPharyngealObstruction);
            }
            set
            {
                _params.Write(ParameterName.AirwayPharyngealObstruction, value);
            }
        }

        public int TongueEdemaParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayTongueEdemaPercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayTongueEdemaPercent, value);
            }
        }

        /// <summary>
        /// Tracheostoma opening is subscribed twice: once into the combined AirwayIssueChange and
        /// once into its own StomaChanged event.
        /// </summary>
        public int StomaParam
        {
            get
            {
                return _params.ReadInt(ParameterName.AirwayTracheostomaOpeningPercent);
            }
            set
            {
                _params.Write(ParameterName.AirwayTracheostomaOpeningPercent, value);
            }
        }

        public bool CervicalMotionParam
        {
            get
            {
                return _params.ReadBool(ParameterName.AirwayDecreasedCervicalMotion);
            }
            set
            {
                _params.Write(ParameterName.AirwayDecreasedCervicalMotion, value);
            }
        }

        public bool TrismusParam
        {
            get
            {
                return _params.ReadBool(ParameterName.AirwayTrismus);
            }
            set
            {
                _params.Write(ParameterName.AirwayTrismus, value);
            }
        }

        public bool FBAOParam
        {
            get
            {
                return _params.ReadBool(ParameterName.AirwayFBAO);
            }
            set
            {
                _params.Write(ParameterName.AirwayFBAO, value);
            }
        }

        /// <summary>
        /// AirFlowBlocked also has two callbacks: it is part of AirwayIssueArgs and it drives
        /// AirFlowBlockedChanged on its own.
        /// </summary>
        public bool AirFlowBlockedParam
        {
            get
            {
                return _params.ReadBool(ParameterName.AirFlowBlocked);
            }
            set
            {
                _params.Write(ParameterName.AirFlowBlocked, value);
            }
        }


        /// <summary>
        /// Read-only. Its value is forwarded as the argument of StomachDistentionChange by
        /// StomachDecompressionChangedFromServer.
        /// </summary>
        public double StomachDecompressionParam
        {
            get
            {
                return _params.ReadDouble(ParameterName.AirwayStomachDecompression);
            }
        }

        public bool StomachInflationDetectedParam
        {
            get
            {
                return _params.ReadBool(ParameterName.StomachInflationMain);
            }
        }

        /// <summary>
        /// Read-only value of the IntubationMistakeBool parameter, forwarded through
        /// RightStemIntubationDetectedChange.
        /// </summary>
        public bool RightStemIntubationDetectedParam
        {
            get
            {
                return _params.ReadBool(ParameterName.IntubationMistakeBool);
            }
        }

        public bool BagMaskVentilationRunningParam
        {
            get
            {
                // Only an integer value of exactly 1 counts as running. Zero and any other
                // direction code read as not running.
                return _params.ReadInt(ParameterName.BagMaskVentilationDirection) == 1;
            }
        }

        /// <summary>
        /// VentilationVolumeChanged uses this as a bit field and tests only bit 0 (mask 0x01). When
        /// bit 0 is set, bag-mask detection is suspended.
        /// </summary>
        public int ExternalLungMode
        {
            get
            {
                return _params.ReadInt(ParameterName.ExternalLungMode);
            }
        }

        public bool CO2ExhalationParam
        {
            get
            {
                return _params.ReadBool(ParameterName.RespirationCO2Exhalation);
            }
            set
            {
                _params.Write(ParameterName.RespirationCO2Exhalation, value);
            }
        }

        /// <summary>
        /// Upper obstruction and airway resistance are sent together through
        /// ObstructionResistanceChange. obstructionConverter maps the obstruction value onto the
        /// four display levels.
        /// </summary>
        public double UpperObstructionParam
        {
            get
            {
                return _params.ReadDouble(ParameterName.AirwayObstructionUpper);
            }
        }

        public double ResistanceParam
        {
            get
            {
                return _params.ReadDouble(ParameterName.AirwayResistance);
            }
        }

        public string BreathingDirectionParam
        {
            get
            {
                // Uses ToString rather than ReadString. The animation converters compare the
                // result with "inhaling" and "exhaling", and any other text gives animation step
                // 0.
                return _params.ToString(ParameterName.BreathingDirection);
            }
        }

        /// <summary>
        /// The resp rate.
        /// </summary>
        public double RespRateParam
        {
            get
            {
                return _params.ReadDouble(ParameterName.RespRate);
            }
            set 
            {
                // The getter reads RespRate but the setter writes OverrideRespRate, so a value set
                // here is not necessarily what the getter returns next.
                _params.Write(ParameterName.OverrideRespRate, value);
            }
        }


        /// <summary>
        /// The two spontaneous volumes and the two VLung ventilation volumes are the four inputs to
        /// breathAnimationCombinedStepConverter. The converter treats values above 0 as inhaled
        /// volume.
        /// </summary>
        public int SpontaneousBreathVolumeLeft
        {
            get
            {
                return _params.ReadInt(ParameterName.SAPSSpontaneousBreathVolumeLeftLung);
            }
        }

        public int SpontaneousBreathVolumeRight
        {
            get
            {
                return _params.ReadInt(ParameterName.SAPSSpontaneousBreathVolumeRightLung);
            }
        }

        public int VLungLeftParam
        {
            get
            {
                return _params.ReadInt(ParameterName.VlungLeft);
            }
        }

        public int VLungRightParam
        {
            get
            {
                return _params.ReadInt(ParameterName.VlungRight);
            }
        }

        public string BagMaskVentilationDirection
        {
            get
            {
                // Same parameter that BagMaskVentilationRunningParam reads as an integer. Here its
                // string form is compared with "inhaling" and "exhaling" in the animation
                // converters.
                return _params.ToString(ParameterName.BagMaskVentilationDirection);
            }
        }

        /// <summary>
        /// The limit for reporting airway obstruction as being not existent
        /// </summary>
        public double AirwayObstructionNoLimit
        {
            get
            {
                // obstructionConverter checks the three limits in order no, severe, maximal. Its
                // levels only come out as intended if the store holds them in ascending order.
                return _params.ReadDouble(ParameterName.AirwayObstructionNoLimit);
            }
        }

        /// <summary>
        /// The limit for reporting airway obstruction as being as severe
        /// </summary>
        public double AirwayObstructionSevereLimit
        {
            get
            {
                return _params.ReadDouble(ParameterName.AirwayObstructionSevereLimit);
            }
        }

        /// <summary>
        /// The limit for reporting airway obstruction as being as maximal
        /// </summary>
        public double AirwayObstructionMaximalLimit
        {
            get
            {
                return _params.ReadDouble(ParameterName.AirwayObstructionMaximalLimit);
            }
        }

        /// <summary>
        /// Whether the doctor service is started
        /// </summary>
        public bool ScenarioStartedDoc
        {
            // Read by ScenarioStartedDocChanged when the ScenarioStarted parameter changes; false
            // is the value that triggers preparation for a new session.
            get
            {
                return _params.ReadBool(ParameterName.ScenarioStarted);
            }
        }

        /// <summary>
        /// Written by setAirwayClosed. Changes come back through setTongueFallbackCheckbox, which
        /// SetupParameters also calls once to seed listeners.
        /// </summary>
        public bool TongueFallback
        {
            set
            {
                _params.Write(ParameterName.TongueFallback, value);
            }

            get
            {
                return _params.ReadBool(ParameterName.TongueFallback);
            }
        }

        /// <summary>
        /// Read-only preset selection from doctor UI
        /// </summary>
        public int PresetSelectionDoc
        {
            get
            {
                // Raw integer that presetSelectionChanged casts to AirwayPresetEnum.
                return _params.ReadInt(ParameterName.SAPSPresetSelection);
            }
        }

        /// <summary>
        /// Selected breathing pattern flag
        /// </summary>
        public string BreathingPattern
        {
            set
            {
                // When the parameter is absent from the store, the write is skipped silently and
                // the getter returns an empty string. Callers cannot tell a missing parameter from
                // an empty pattern.
                if (!_params.IsNull(ParameterName.BreathingPattern))
                    _params.Write(ParameterName.BreathingPattern, value);
            }
            get
            {
                if (_params.IsNull(ParameterName.BreathingPattern))
                    return "";

                return _params.ReadString(ParameterName.BreathingPattern);
            }
        }

        /// <summary>
        /// Selected Chest rise flag
        /// </summary>
        public string ChestRise
        {
            set
            {
                if (!_params.IsNull(ParameterName.ChestRise))
                    _params.Write(ParameterName.ChestRise, value);
            }
            get
            {
                if (_params.IsNull(ParameterName.ChestRise))
                    return "";

                return _params.ReadString(ParameterName.ChestRise);
            }
        }

        /// <summary>
        /// Is stomach distention enabled flag
        /// </summary>
        public bool EnableStomachDistention
        {
            set
            {
                if (!_params.IsNull(ParameterName.StomachDistentionEnabled))
                    _params.Write(ParameterName.StomachDistentionEnabled, value);
            }
            get
            {
                // A missing parameter reads as disabled, and the setter above ignores writes in
                // that case.
                if (_params.IsNull(ParameterName.StomachDistentionEnabled))
                    return false;

                return _params.ReadBool(ParameterName.StomachDistentionEnabled);
            }
        }

        /// <summary>
        /// Used for release air button
        /// </summary>
        public void StomachReleaseAir()
        {
            // Fires the release-air trigger parameter only if it exists. The store echoes the
            // trigger back through onReleaseAirRequested to stomachDistentionReleaseAirEvent.
            if (!_params.IsNull(ParameterName.StomachDistentionReleaseAir))
            {
                _params.TriggerEvent(ParameterName.StomachDistentionReleaseAir);
            }
        }

        /// <summary>
        /// Used for fill air button
        /// </summary>
        public void StomachFillAir()
        {
            // Fill requires distention to be enabled, so a disabled flag is switched on first
            // through EnableStomachDistention. If the enabled parameter is missing, this step is
            // skipped but the inflate trigger below is still fired.
            if (!_params.IsNull(ParameterName.StomachDistentionEnabled))
            {
                if (_params.ReadBool(ParameterName.StomachDistentionEnabled) == false)
                    EnableStomachDistention = true;
            }

            if (!_params.IsNull(ParameterName.StomachDistentionInflate))
            {
                _params.TriggerEvent(ParameterName.StomachDistentionInflate);
            }
        }

        #endregion Params

        // ==================================================================================================
        // Lifecycle
        //===================================================================================================
        #region Lifecycle
        
        private readonly ISimulatorParameters _params;
        /// <summary>
        /// Last known volume-threshold state, toggled only in VentilationVolumeChanged. The edge
        /// detection there compares new volumes against this stored value.
        /// </summary>
        private bool hasAssistedVentilation = false;

        // These are never really used, all the programing was done on the server side, but we still need the Lists to do the UI conversions
        public static List<int> complianceRange = new List<int>();
        /// <summary>
        /// Static, so every AirwayService instance shares these lists.
        /// UpdateServiceFromCapabilities replaces them with the caller's list objects, and the
        /// converters below index them with 1-based UI indexes; empty lists give index 1 or value
        /// 0.
        /// </summary>
        public static List<int> resistanceRange = new List<int>();
        /// <summary>
        /// Windows Forms timer, so its Tick runs on the UI message loop. It stays null until
        /// SetupParameters creates it, so rising volume edges reaching Stop/Start need
        /// SetupParameters to have run first.
        /// </summary>
        private System.Windows.Forms.Timer assistedVentTimer;

        /// <summary>
        /// Set once the timer has ticked since the last rising edge, and cleared on each rising
        /// edge. VentilationVolumeChanged uses it to decide whether a falling edge is reported at
        /// once or left to the tick.
        /// </summary>
        private bool assistedVentTimerTimeout = false;

        /// <summary>
        /// Holds the enum default until SetupParameters reads it from SessionManager. The bag-mask
        /// volume threshold and the ventilation animation scale both depend on it.
        /// </summary>
        private ManikinNameEnum manikinType;

        /// <summary>
        /// Both timestamps start at construction time. RespRateChangedFromServer moves one of them
        /// only when the rate crosses 40 breaths in that direction, so each marks the start of the
        /// current high or low episode.
        /// </summary>
        public DateTime LastHighRespRateTime = DateTime.Now;
        public DateTime LastLowRespRateTime = DateTime.Now;

        /// <summary>
        /// Takes the parameter store explicitly; the parameterless constructor uses the global
        /// SimulatorApi store instead.
        /// </summary>
        public AirwayService(ISimulatorParameters parameters)
        {
            this._params = parameters;
        }
        /// <summary>
        /// Binds to the process-wide SimulatorApi.Parameters instance, so every instance made this
        /// way shares one store.
        /// </summary>
        public AirwayService()
        {
            this._params = SimulatorApi.SimulatorApi.Parameters;
        }
        /// <summary>
        /// Subscribe to parameter change events for every airway service parameter of interest
        /// </summary>
        public void Subscribe()
        {
            // Value-change subscriptions. Several parameters can route to one handler, and each
            // handler re-reads all the values it needs, so the parameter that fired does not
            // matter.
            _params.Subscribe(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase1, LungRecruitmentChangedFromServer);
            _params.Subscribe(ParameterName.AirwayOpenBreathsMinNrOKVentsPhase2, LungRecruitment2ChangedFromServer);
            _params.Subscribe(ParameterName.LungRecruitmentBool, LungRecruitmentFlagChangedFromServer);
            // The three compliance and resistance parameters all feed one handler that raises a
            // single event with compliance, left and right resistance.
            _params.Subscribe(ParameterName.AirwayLungCompliancePercent, ResistanceComplianceChangedFromServer);
            _params.Subscribe(ParameterName.AirwayLungResistanceLeftPercent, ResistanceComplianceChangedFromServer);
            _params.Subscribe(ParameterName.AirwayLungResistanceRightPercent, ResistanceComplianceChangedFromServer);
            // All ten airway-issue parameters feed AirwayIssueChangedFromServer, which rebuilds
            // the whole AirwayIssueArgs on any single change.
            _params.Subscribe(ParameterName.AirwayPneumothoraxLeftVer2, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayPneumothoraxRightVer2, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayLaryngospasmPercent, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayPharyngealObstruction, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayTongueEdemaPercent, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayTracheostomaOpeningPercent, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayDecreasedCervicalMotion, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayTrismus, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirwayFBAO, AirwayIssueChangedFromServer);
            _params.Subscribe(ParameterName.AirFlowBlocked, AirwayIssueChangedFromServer);
            // Second callback on the tracheostoma parameter, so a change raises both
            // AirwayIssueChange and StomaChanged.
            _params.Subscribe(ParameterName.AirwayTracheostomaOpeningPercent, StomaChangedFromServer);
            _params.Subscribe(ParameterName.AirwayStomachDecompression, StomachDecompressionChangedFromServer);
            _params.Subscribe(ParameterName.StomachInflationMain, StomachInflationDetectedChangedFromServer);
            _params.Subscribe(ParameterName.IntubationMistakeBool, RightStemIntubationDetectedChangedFromServer);
            _params.Subscribe(ParameterName.RespirationCO2Exhalation, CO2ExhalationChangedFromServer);
            _params.Subscribe(ParameterName.AirwayObstructionUpper, ObstructionResistanceChangedFromServer);
            _params.Subscribe(ParameterName.AirwayResistance, ObstructionResistanceChangedFromServer);
            _params.Subscribe(ParameterName.RespRate, RespRateChangedFromServer);
            // Spontaneous and ventilation volumes both recompute the combined animation step.
            // VlungLeft and VlungRight additionally run bag-mask threshold detection in
            // VentilationVolumeChanged.
            _params.Subscribe(ParameterName.SAPSSpontaneousBreathVolumeLeftLung, SpontaneousBreathVolumeChanged);
            _params.Subscribe(ParameterName.SAPSSpontaneousBreathVolumeRightLung, SpontaneousBreathVolumeChanged);
            _params.Subscribe(ParameterName.VlungLeft, VentilationVolumeChanged);
            _params.Subscribe(ParameterName.VlungRight, VentilationVolumeChanged);


            // SAPS specific (from Doctor service)
            _params.Subscribe(ParameterName.CantVentilate, CantVentilateDoc, EventType.Trigger);
            // EventType.Trigger subscriptions react to one-shot trigger parameters rather than to
            // value changes. The trigger methods in the UI actions region fire these same
            // parameters.
            _params.Subscribe(ParameterName.CantIntubate, CantIntubateDoc, EventType.Trigger);
            _params.Subscribe(ParameterName.BilateralTensionPneumothorax, PneumothoraxWithResistance, EventType.Trigger);
            _params.Subscribe(ParameterName.LeftSidedTensionPneumothorax, PneumothoraxWithResistanceLeft, EventType.Trigger);
            _params.Subscribe(ParameterName.RightSidedTensionPneumothorax, PneumothoraxWithResistanceRight, EventType.Trigger);
            // ScenarioStarted is a value subscription, not a trigger, because its handler acts on
            // the current boolean.
            _params.Subscribe(ParameterName.ScenarioStarted, ScenarioStartedDocChanged);
            //SAPS specific UI only (but still from Doctor service)
            _params.Subscribe(ParameterName.ResetAll, ResetAllDoc, EventType.Trigger);
            // Tongue fallback, preset selection and stomach distention enable are value
            // subscriptions whose handlers forward the current value without a try/catch.
            _params.Subscribe(ParameterName.TongueFallback, setTongueFallbackCheckbox);
            //SAPS specific (from Doctor service)
            _params.Subscribe(ParameterName.SAPSPresetSelection, presetSelectionChanged);
            _params.Subscribe(ParameterName.StomachDistentionEnabled, stomachDistentionEnabledChanged);
            // Release-air and inflate are triggers; StomachReleaseAir and StomachFillAir fire
            // them.
            _params.Subscribe(ParameterName.StomachDistentionReleaseAir, onReleaseAirRequested, EventType.Trigger);
            _params.Subscribe(ParameterName.StomachDistentionInflate, onFillAirRequested, EventType.Trigger);

            // BreathingPattern and ChestRise
            _params.Subscribe(ParameterName.BreathingPattern, breathingPatternChanged);
            // Breathing pattern and chest rise events carry no value, so listeners must read
            // BreathingPattern or ChestRise themselves.
            _params.Subscribe(ParameterName.ChestRise, chestRiseChanged);
            // Second AirFlowBlocked subscription, feeding AirFlowBlockedChanged alongside the
            // combined issue event from the earlier subscription.
            _params.Subscribe(ParameterName.AirFlowBlocked, airFlowBlockedChanged);
        }
        #endregion Lifecycle

        //===================================================================================================
        // Logic code
        #region Logic code
        /// <summary>
        /// One-time function that pulls current values of all airway service params into the UI from the server
        /// This is used when connecting & initializing the UI - or for library integration.
        /// If it was not described in the airway simulation panel spec, it doesnt belong here.
        /// </summary>
        public void SetupParameters()
        {
            // The assisted-ventilation timer is created before the subscription, since
            // VentilationVolumeChanged restarts it on every rising edge, the first included.
            assistedVentTimer = new Timer();
            // Tick handler runs once per rising edge: it stops the timer after its first tick.
            assistedVentTimer.Tick += new EventHandler(assistedVentTimer_Tick);
            // 1000 ms is the minimum time between a bag-mask running notice of true and the
            // following notice of false.
            assistedVentTimer.Interval = 1000;
            // If Subscribe, the tongue-fallback push or the manikin lookup throws, the remaining
            // statements in this block are skipped and the error is reported. The value pushes
            // below still run, possibly with the default manikin type.
            try
            {
                Subscribe();
                setTongueFallbackCheckbox(null, null);
                manikinType = SessionManager.get().ManikinType;
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }

            //Instead of subscribing to TRAP_ Airway obstruction flag from the server, we just pull the flag when the airway resistances are updated
            //Send the current server parameters on through the update events
            //This will update the details pane
            ResistanceComplianceChangedFromServer(this, null);
            // Each handler is called with null args and re-reads the store, so listeners receive
            // the current state as if every parameter had just changed.
            AirwayIssueChangedFromServer(this, null);
            StomachDecompressionChangedFromServer(this, null);
            StomachInflationDetectedChangedFromServer(this, null);
            ObstructionResistanceChangedFromServer(this, null);
            // Both volume calls recompute the same animation step. VentilationVolumeChanged also
            // compares volumes to the threshold, so if ventilation is already above it and bit 0
            // of ExternalLungMode is clear, bag-mask running is reported true here and the timer
            // starts.
            SpontaneousBreathVolumeChanged(this, null);
            VentilationVolumeChanged(this, null);
            RespRateChangedFromServer(this, null);
            CO2ExhalationChangedFromServer(this, null);
            airFlowBlockedChanged(this, null);
            //Server doesnt provide display with current params for lung recruitemnt or the innate-combobox-values. Also, this is an UI-only feature.
            LungRecruitmentChangedFromServer(this, null);
            LungRecruitment2ChangedFromServer(this, null);
            // Casts the current preset integer to AirwayPresetEnum for listeners. An integer
            // outside the defined members is passed as an unnamed enum value.
            presetSelectionChanged(this, null);
            LungRecruitmentFlagChangedFromServer(this, null);
        }


        /// <summary>
        /// Parameter callbacks ignore sender and args and re-read the store, so they also serve as
        /// "push current value" calls, as in SetupParameters.
        /// </summary>
        public void LungRecruitmentChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitmentChange != null)
            {
                try
                {
                    LungRecruitmentChange(LungRecruitmentParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void LungRecruitment2ChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitment2Change != null)
            {
                try
                {
                    LungRecruitment2Change(LungRecruitmentParam2);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void LungRecruitmentFlagChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitmentFlagChange != null)
            {
                try
                {
                    LungRecruitmentFlagChange(LungRecruitmentFlag);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void ResistanceComplianceChangedFromServer(object sender, EventArgs args)
        {
            try
            {
                // Reads compliance, left and right resistance in that order at call time, then
                // raises one event. A read failure is reported the same way as a listener failure.
                if (ResistanceComplianceChange != null)
                    ResistanceComplianceChange(ComplianceParam, ResistanceLeftParam, ResistanceRightParam);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        public void AirwayIssueChangedFromServer(object sender, EventArgs args)
        {
            if (AirwayIssueChange != null)
            {
                try
                {
                    // The constructor is positional, so argument order here must match
                    // AirwayIssueArgs: pneumothorax left and right first, stoma last.
                    // ManikinAirwayIssueChange writes the same ten fields back.
                    AirwayIssueArgs a = new AirwayIssueArgs(
                        PneumothoraxLeftParam,
                        PneumothoraxRightParam,
                        LaryngospasmParam,
                        PharyngObstructParam,
                        TongueEdemaParam,
                        CervicalMotionParam,
                        TrismusParam,
                        FBAOParam,
                        AirFlowBlockedParam,
                        StomaParam);

                    AirwayIssueChange(a);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Separate stoma-only event, raised on the same parameter change that also raises
        /// AirwayIssueChange.
        /// </summary>
        public void StomaChangedFromServer(object sender, EventArgs args)
        {
            if (StomaChanged != null)
            {
                try
                {
                    StomaChanged(StomaParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Raises StomachDistentionChange with the decompression value.
        /// </summary>
        public void StomachDecompressionChangedFromServer(object sender, EventArgs args)
        {
            if (StomachDistentionChange != null)
            {
                try
                {
                    StomachDistentionChange(StomachDecompressionParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void StomachInflationDetectedChangedFromServer(object sender, EventArgs args)
        {
            if (StomachInflationDetectedChange != null)
            {
                try
                {
                    StomachInflationDetectedChange(StomachInflationDetectedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void RightStemIntubationDetectedChangedFromServer(object sender, EventArgs args)
        {
            if (RightStemIntubationDetectedChange != null)
            {
                try
                {
                    RightStemIntubationDetectedChange(RightStemIntubationDetectedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void CO2ExhalationChangedFromServer(object sender, EventArgs args)
        {
            if (CO2ExhalationChange != null)
            {
                try
                {
                    CO2ExhalationChange(CO2ExhalationParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }


        public void ObstructionResistanceChangedFromServer(object sender, EventArgs args)
        {
            try
            {
                if (ObstructionResistanceChange != null)
                    ObstructionResistanceChange(UpperObstructionParam, ResistanceParam);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Respond to a change in doctors assigned Airway Flow (stop flow checkbox)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void airFlowBlockedChanged(object sender, EventArgs args)
        {
            if (AirFlowBlockedChanged != null)
            {
                try
                {
                    AirFlowBlockedChanged(AirFlowBlockedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }


        /// <summary>
        /// Spontaneous volume changes only move the animation; they take no part in bag-mask
        /// detection.
        /// </summary>
        public void SpontaneousBreathVolumeChanged(object sender, EventArgs args)
        {
            OnBreathAnimationStepChange(breathAnimationCombinedStepConverter(SpontaneousBreathVolumeLeft,SpontaneousBreathVolumeRight, VLungLeftParam, VLungRightParam));
        }

        /// <summary>
        /// Updates the bagMask volumes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void VentilationVolumeChanged(object sender, EventArgs args)
        {
            // Recomputes the animation step from all four volumes first, then runs bag-mask
            // detection on the ventilation volumes only.
            OnBreathAnimationStepChange(breathAnimationCombinedStepConverter(SpontaneousBreathVolumeLeft, SpontaneousBreathVolumeRight, VLungLeftParam, VLungRightParam));

            // Volume threshold for counting as assisted ventilation: 36 by default and 6 for the
            // two manikin types listed below. The comparison is strict, so a volume equal to the
            // threshold does not count.
            int THRESHOLD = 36;

            switch (manikinType)
            {
                case ManikinNameEnum.ManikinNumber28:
                case ManikinNameEnum.ManikinNumber29:
                    THRESHOLD = 6;
                    break;
            }

            // Edge detection: the body runs only when the above-threshold state differs from
            // hasAssistedVentilation. For example, with the default threshold, stored false and
            // left 40, right 0, 40 > 36 differs from false, so a rising edge is handled.
            if (hasAssistedVentilation != (VLungLeftParam > THRESHOLD ||
                VLungRightParam > THRESHOLD))
            {

                // Detection is suspended while bit 0 of ExternalLungMode is set; a missing
                // parameter counts as clear, and || keeps the getter from being read in that case.
                // Because the flag is not toggled while suspended, the same edge is seen again on
                // a later callback once the bit clears.
                if (_params.IsNull(ParameterName.ExternalLungMode) || ((ExternalLungMode & 0x01) == 0))
                {
                    // Flipping the flag is enough here, since the outer check guarantees the new
                    // state is the opposite of the stored one.
                    hasAssistedVentilation = !hasAssistedVentilation;

                    // On a rising edge the timeout flag is cleared and Stop then Start restarts
                    // the one-second interval from now.
                    if (hasAssistedVentilation)
                    {
                        assistedVentTimerTimeout = false;
                        assistedVentTimer.Stop();
                        assistedVentTimer.Start();
                    }
                    if (BagMaskVentilationRunningChange != null)
                    {
                        // A rising edge is reported at once. A falling edge is reported only if
                        // the timer has already timed out; otherwise the tick reports false. For
                        // example, a start at 0 s and a stop at 0.4 s give no event at 0.4 s and a
                        // false notice at 1.0 s.
                        if (hasAssistedVentilation || assistedVentTimerTimeout)
                        {
                            try
                            {
                                BagMaskVentilationRunningChange(hasAssistedVentilation);
                            }
                            catch (Exception e)
                            {
                                ClientWarningManager.get().reportException(e);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// One-shot: reports false only if ventilation is still below threshold at tick time. If
        /// volume rose again before the tick, the restarted timer ticks later and nothing is
        /// reported.
        /// </summary>
        private void assistedVentTimer_Tick(object sender, EventArgs e)
        {
            if (hasAssistedVentilation == false && BagMaskVentilationRunningChange != null)
            {
                try
                {
                    BagMaskVentilationRunningChange(hasAssistedVentilation);
                }
                catch (Exception h)
                {
                    ClientWarningManager.get().reportException(h);
                }
            }
            // Marks the window as elapsed, so later falling edges are reported immediately by
            // VentilationVolumeChanged until the next rising edge.
            assistedVentTimerTimeout = true;
            assistedVentTimer.Stop();
        }

        /// <summary>
        /// Records episode start times around a 40 breaths-per-minute boundary, then forwards the
        /// rate.
        /// </summary>
        public void RespRateChangedFromServer(object sender, EventArgs args)
        {
            try
            {
                // Strictly greater than 40.0 counts as high; exactly 40.0 counts as low.
                if (RespRateParam > 40.0)
                {
                    // LastHigh moves only if it is not already newer than LastLow, so repeated
                    // high readings keep the first one. For example, readings of 45, 50 and 30 set
                    // LastHigh at 45, leave it at 50, and set LastLow at 30.
                    if (LastHighRespRateTime <= LastLowRespRateTime)
                    {
                        LastHighRespRateTime = DateTime.Now;
                    }
                }
                else
                {
                    // Mirror of the high branch. Since both timestamps start equal, the very first
                    // reading updates whichever side it falls on.
                    if (LastLowRespRateTime <= LastHighRespRateTime)
                    {
                        LastLowRespRateTime = DateTime.Now;
                    }
                }
                // RespRateParam is read again for the event. A change between the threshold check
                // and this read would be forwarded without updating the timestamps.
                if (RespRateChange != null)
                    RespRateChange(RespRateParam);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }
        

        /// <summary>
        /// Trigger handlers raise value-less events; subscribers learn only that the doctor-side
        /// trigger fired.
        /// </summary>
        public void CantVentilateDoc(object sender, EventArgs args)
        {
            if (CantVentilateDocFired != null)
            {
                try
                {
                    CantVentilateDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        private void CantIntubateDoc(object sender, EventArgs args)
        {
            if (CantIntubateDocFired != null)
            {
                try
                {
                    CantIntubateDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        private void PneumothoraxWithResistance(object sender, EventArgs args)
        {
            if (PneumothoraxWithResistanceDocFired != null)
            {
                try
                {
                    PneumothoraxWithResistanceDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        private void PneumothoraxWithResistanceLeft(object sender, EventArgs args)
        {
            if (PneumothoraxWithResistanceLeftDocFired != null)
            {
                try
                {
                    PneumothoraxWithResistanceLeftDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        private void PneumothoraxWithResistanceRight(object sender, EventArgs args)
        {
            if (PneumothoraxWithResistanceRightDocFired != null)
            {
                try
                {
                    PneumothoraxWithResistanceRightDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Forwards the reset trigger. Nothing in this class resets its own fields, such as
        /// hasAssistedVentilation or the timestamps.
        /// </summary>
        private void ResetAllDoc(object sender, EventArgs args)
        {
            if (ResetAllDocFired != null)
            {
                try
                {
                    ResetAllDocFired();
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Unlike most handlers there is no try/catch, so a listener exception propagates to the
        /// caller. In SetupParameters that caller is inside the try block.
        /// </summary>
        private void setTongueFallbackCheckbox(object sender, EventArgs args)
        {
            if (tongueFallbackChangedEvent != null)
            {
                tongueFallbackChangedEvent(TongueFallback);
            }
        }

        private void presetSelectionChanged(Object sender, EventArgs args)
        {
            if (presetChangedEvent != null)
            {
                // Direct cast with no range check; Custom corresponds to 0.
                presetChangedEvent((AirwayPresetEnum)PresetSelectionDoc);
            }
        }

        private void stomachDistentionEnabledChanged(Object sender, EventArgs args)
        {
            if (stomachDistentionEnabledChangedEvent != null)
            {
                // Reads the parameter directly rather than through EnableStomachDistention, so the
                // missing-parameter default of false does not apply here.
                stomachDistentionEnabledChangedEvent(_params.ReadBool(ParameterName.StomachDistentionEnabled));
            }
        }

        /// <summary>
        /// Release-air and fill-air handlers have no try/catch either, so listener exceptions reach
        /// the parameter store's callback.
        /// </summary>
        private void onReleaseAirRequested(Object sender, EventArgs args)
        {
            if (stomachDistentionReleaseAirEvent != null)
            {
                stomachDistentionReleaseAirEvent();
            }
        }

        private void onFillAirRequested(Object sender, EventArgs args)
        {
            if (stomachDistentionFillAirEvent != null)
            {
                stomachDistentionFillAirEvent();
            }
        }

        /// <summary>
        /// Fired when breathing pattern flag changes
        /// </summary>
        private void breathingPatternChanged(Object sender, EventArgs args)
        {
            // Value-less notifications; listeners read BreathingPattern or ChestRise to get the
            // new flag.
            if (BreathingPatternChange != null)
            {
                BreathingPatternChange();
            }
        }

        /// <summary>
        /// Fired when chest rise flag changes
        /// </summary>
        private void chestRiseChanged(Object sender, EventArgs args)
        {
            if (ChestRiseChange != null)
            {
                ChestRiseChange();
            }
        }
        #endregion Logic code

        //===================================================================================================
        // Support code
        #region Support code
        /// <summary>
        /// Call this when airway issue state changes locally / was set from UI control.
        /// This will send the new state to the manikin & save the chnages, and all enabled observers will recieve this change update.
        /// </summary>
        /// <param name="args">the new airway issue state: AirwayIssueArgs</param>
        public void ManikinAirwayIssueChange(AirwayIssueArgs args)
        {

            // One store write per field. Nothing here raises AirwayIssueChange directly, so
            // listeners see the change only through the parameter subscriptions.
            PneumothoraxLeftParam = args.pneumoLeft;
            StomaParam = args.stoma;
            PneumothoraxRightParam = args.pneumoRight;
            LaryngospasmParam = args.laryngospasm;
            PharyngObstructParam = args.pharyngeal;
            TongueEdemaParam = args.tongueEdema;
            CervicalMotionParam = args.cervical;
            TrismusParam = args.trismus;
            FBAOParam = args.fbao;
            AirFlowBlockedParam = args.airflowBlocked;
        }

        /// <summary>
        /// Replaces the shared static lists for every instance, then re-raises
        /// ResistanceComplianceChange so listeners convert the current values with the new ranges.
        /// </summary>
        public void UpdateServiceFromCapabilities(List<int> resistanceRangeFromUI, List<int> complianceRangeFromUI)
        {
            resistanceRange = resistanceRangeFromUI;
            complianceRange = complianceRangeFromUI;
            ResistanceComplianceChangedFromServer(null, null);
        }

        public void OnInsertTubeCheckboxChange(bool isChecked, bool hasTracheostomyOpening)
        {
            if (isChecked)
            {
                // Reports a network event: inserting an advanced airway, tagged with the
                // tracheostomy-tube value when there is a tracheostomy opening, and no values
                // otherwise.
                NetClientManager.sGet().eventOccurred(new EventValue()
                {
                    eventId = "Zalrevel.Event.Insert advanced airway",
                    values = hasTracheostomyOpening ? new string[] { "Tracheostomy tube" } : null
                });
            }
            else
            {
                // Unchecking reports the extubation event with no values.
                NetClientManager.sGet().eventOccurred(new EventValue()
                {
                    eventId = "Zalrevel.Event.Extubate",
                    values = null
                });
            }
        }

        /// <summary>
        /// Maps a compliance value to a reversed 1-based index: the first list entry at or above
        /// comp gives Count - i. For example, with [10, 20, 30], 15 gives 3 - 1 = 2 and 5 gives 3.
        /// This assumes an ascending list.
        /// </summary>
        public int complianceValueToIndexConverter(int comp)
        {
            for (int i = 0; i < complianceRange.Count; i++)
            {
                if (comp <= complianceRange[i])
                {
                    return complianceRange.Count - i;
                }
            }
            // Values above every entry, and an empty list, give index 1, the same index as the
            // largest entry.
            return 1;
        }

        /// <summary>
        /// Convert a compliance index from the UI to a compliance value
        /// </summary>
        /// <param name="comp">index starting on 1.</param>
        /// <returns></returns>
        public int complianceIndexToValueConverter(int comp)
        {
            // Inverse of the reversed mapping: index 1 gives the last entry and Count gives the
            // first. Indexes out of range, or any index on an empty list, give 0.
            if (comp < 1 || comp > complianceRange.Count)
            {
                return 0;
            }
            if (complianceRange.Count == 1)
            {
                return complianceRange[0];
            }
            // For example, with [10, 20, 30], index 2 gives entry 1, which is 20. A round trip
            // snaps 15 up to 20. The single-entry branch above gives the same result as this
            // formula.
            return complianceRange[complianceRange.Count - comp];
        }


        /// <summary>
        /// Picks the nearest list entry. The strict &lt; keeps the earlier entry on ties, and the
        /// starting best of 1000 means differences of 1000 or more are never chosen. For example,
        /// with [5, 20, 50], 30 gives differences 25, 10 and 20, so index 2.
        /// </summary>
        public int resistanceValueToIndexConverter(int res)
        {
            //Choose the closest value from the list
            int best = 1000;
            int bestIndex = 0;
            for (int i = 0; i < resistanceRange.Count; i++)
            {
                int diff = Math.Abs(res - resistanceRange[i]);
                if (diff < best)
                {
                    best = diff;
                    bestIndex = i;
                }
            }
            // Converts to a 1-based index. An empty list, or no entry within 1000, gives 1.
            return bestIndex + 1;
        }

        /// <summary>
        /// Convert a resistance index to a resistance value (cmH2O/L/sec)
        /// </summary>
        /// <param name="res">index starting on 1.</param>
        /// <returns>The resistance value</returns>
        public int resistanceIndexToValueConverter(int res)
        {
            // Not reversed, unlike compliance: index n gives entry n - 1. Out-of-range indexes
            // give 0.
            if (res < 1 || res > resistanceRange.Count)
            {
                return 0;
            }
            // Gives the same value as the general formula below.
            if (res == 1)
            {
                return resistanceRange[0];
            }
            return resistanceRange[res - 1];
        }

        /// <summary>
        /// obtains the index level for airway obstruction
        /// 1-None , 2-Moderate, 3-Severe, 4-Maximum
        /// </summary>
        /// <param name="obs">obstruction value currently on the sim</param>
        /// <returns></returns>
        public int obstructionConverter(double obs)
        {
            // Strict < comparisons, so a value equal to a limit falls into the next level. With
            // limits 0.1, 0.5 and 0.9, a value of 0.5 gives 3 (Severe).
            if (obs < AirwayObstructionNoLimit)
                return 1;   //None
            if (obs < AirwayObstructionSevereLimit)
                return 2;   //Moderate
            if (obs < AirwayObstructionMaximalLimit)
                return 3;   //Severe
            return 4;       //Maximum
        }

        /// <summary>
        /// Convert a breath animaation step to the perceived virtual time where the lung
        /// would reach the same maximum volume. 
        /// </summary>
        /// <param name="left">current left lung volume</param>
        /// <param name="right">current right lung volume</param>
        /// <param name="ventilate">true if bag mask animaation, false if spontaneous breath animaation</param>
        /// <returns>A number between 0 and 35 where 0 is end of inhalaation and 35 is end of exhalation</returns>
        public int breathAnimationStepConverter(int left, int right, bool ventilate)
        {
            // For non-negative volumes, inhaling gives steps 0 to 15 and exhaling gives steps 35
            // to 50; any other direction text gives 0.
            int step = 0;
            int animationMaxVolume = ventilate ? 363 : 288;
            string direction = ventilate ? BagMaskVentilationDirection : BreathingDirectionParam;
            int INHALATIONMAX = 15;
            int EXHALATIONMIN = 35;
            // Integer division happens before the conversion to double: 363 / 15 gives 24 and 288
            // / 15 gives 19, not 24.2 and 19.2.
            double animVol = animationMaxVolume / INHALATIONMAX;
            // Only the larger lung matters. For example, with ventilate, max 100 gives 100 / 24.0,
            // truncated to 4; the +1 below makes it 5, so inhaling gives step 5 and exhaling gives
            // 35 + 15 - 5 = 45.
            int virtualTime = (int)(Math.Max(left, right) / animVol);
            if (virtualTime > 0)
            {
                virtualTime = virtualTime + 1;
                if (virtualTime > INHALATIONMAX)
                    virtualTime = INHALATIONMAX;
            }

            if (direction == "inhaling")
            {
                step = virtualTime;
            }
            else if (direction == "exhaling")
            {
                // Exhalation runs the frames backwards from 50. A larger volume gives a step
                // nearer 35, and zero volume gives 50.
                step = EXHALATIONMIN + INHALATIONMAX - virtualTime;
            }
            else
            {
                step = 0;
            }
            return step;
        }

        /// <summary>
        /// Returns the step where the inhalation match the max volume for the combined left and right lung volumes.
        /// </summary>
        /// <param name="leftSpon">current left lung, >0 is inhaled volume</param>
        /// <param name="rightSpon">current right lung, >0 is inhaled volume</param>
        /// <param name="leftVent">current Ventilation left lung, >0 is inhaeld volume</param>
        /// <param name="rightVent">current Ventilation right lung, >0 is inhaeld volume </param>
        /// <returns></returns>
        public int breathAnimationCombinedStepConverter(int leftSpon, int rightSpon, int leftVent, int rightVent)
        {
            // Chooses whichever source, spontaneous or ventilation, is further into its inhalation
            // and uses that source's direction text. VentilationVolumeChanged and
            // SpontaneousBreathVolumeChanged feed it.
            int step = 0;
            int animationMaxVolumeSpon = 288;//from UI
            int animationMaxVolumeVent = 363;//from UI
            ManikinNameEnum manikin = manikinType;
            
            switch (manikin)
            {
                case ManikinNameEnum.ManikinNumber28:
                case ManikinNameEnum.ManikinNumber29:
                    // For these two manikin types the ventilation scale shrinks to 15, so 15 / 10
                    // gives 1 volume unit per frame and small volumes reach the frame cap.
                    animationMaxVolumeVent = 15;
                    break;
            }

            int INHALATIONMAX = 15; // A.K.A. the max number of frames we are going to show on the inhalation - in other words, how smooth the animation is going to be.
            int INHALATIONMIN = 5;
            int EXHALATIONMIN = 35;
            // Integer division again: 288 / 10 gives 28 and 363 / 10 gives 36, so the scales are
            // 28.0 and 36.0 volume units per frame.
            double animVolSpon = animationMaxVolumeSpon/(INHALATIONMAX-INHALATIONMIN);
            double animVolVent = animationMaxVolumeVent/(INHALATIONMAX-INHALATIONMIN);
            // The offset INHALATIONMIN means zero volume gives frame 5. For example, a spontaneous
            // max of 60 gives 60 / 28.0, truncated to 2, plus 5, which is 7.
            int virtualTimeSpon = (int)(Math.Max(leftSpon, rightSpon) / animVolSpon) + INHALATIONMIN;
            int virtualTimeVent = (int)(Math.Max(leftVent, rightVent) / animVolVent) + INHALATIONMIN;
            int virtualTime = virtualTimeVent;
            string direction = BagMaskVentilationDirection;
            // Spontaneous breathing wins only when strictly further along; on a tie, including
            // both at 5, the bag-mask direction is used.
            if (virtualTimeSpon > virtualTimeVent)
            {
                virtualTime = virtualTimeSpon;
                direction = BreathingDirectionParam;
            }

            // This is a hack because as soon as the bag stops being squeezed, the direction of the spon breath volume is still inhaling, whereas it really should either be not breathing or exhaling.
            if (virtualTime == INHALATIONMIN)
                virtualTime = 0;

            // After the zero-volume case is mapped to 0, the smallest nonzero value before +1 is
            // 6, so inhaling steps are 0 or 7 to 15. For example, a ventilation max of 100 gives 2
            // + 5 = 7, then 8, so inhaling gives 8 and exhaling gives 42.
            if (virtualTime > 0)
            {
                virtualTime = virtualTime + 1;
                // Clamps to 15. With the default ventilation scale, volumes of 324 or more (9 ×
                // 36) reach 14 and are capped after the +1.
                if (virtualTime > INHALATIONMAX)
                    virtualTime = INHALATIONMAX;
            }

            if (direction == "inhaling")
            {
                step = virtualTime;
            }
            else if (direction == "exhaling")
            {
                step = EXHALATIONMIN + INHALATIONMAX - virtualTime;
            }
            else
            {
                step = 0;
            }
            return step;
        }
        
        /// <summary>
        /// Static: checks capabilities through ManikinCapabilitiesModel for the given manikin,
        /// independent of any instance. Each case asks for a separate set of features.
        /// </summary>
        public static bool IsAirwayPresetSupported(AirwayPresetEnum preset, ManikinNameEnum manikin)
        {
            switch (preset)
            {
                // Cannot-intubate needs AngleOfTilt, Trismus and TongueEdema; the next preset adds
                // LungCompliance and LungResistance to those three.
                case AirwayPresetEnum.CannotIntubate:
                    {
                        bool canTubeMe = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AngleOfTilt, manikin);
                        bool canTrismus = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Trismus, manikin);
                        bool canTongueEdema = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.TongueEdema, manikin);
                        return canTubeMe && canTrismus && canTongueEdema;
                    }
                case AirwayPresetEnum.CannotIntubateOrVentilate:
                    {
                        bool canTubeMe = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AngleOfTilt, manikin);
                        bool canTrismus = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Trismus, manikin);
                        bool canTongueEdema = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.TongueEdema, manikin);
                        bool canLungComp = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungCompliance, manikin);
                        bool canLungRes = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungResistance, manikin);
                        return canTubeMe && canTrismus && canTongueEdema && canLungComp && canLungRes;
                    }
                // The bilateral preset needs both pneumothorax features plus compliance and
                // resistance.
                case AirwayPresetEnum.PneumothoraxWithResistance:
                    {
                        bool canPneRight = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxLeft, manikin);
                        bool canPneLeft = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxRight, manikin);

                        bool canLungComp = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungCompliance, manikin);
                        bool canLungRes = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungResistance, manikin);
                        return canPneLeft && canPneRight && canLungComp && canLungRes;
                    }
                case AirwayPresetEnum.PneumothoraxWithResistanceLeft:
                    {
                        bool canPneLeft = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxRight, manikin);
                        bool canLungComp = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungCompliance, manikin);
                        return canPneLeft && canLungComp;
                    }
                case AirwayPresetEnum.PneumothoraxWithResistanceRight:
                    {
                        bool canPneRight = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxLeft, manikin);
                        bool canLungRes = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.LungResistance, manikin);
                        return canPneRight && canLungRes;
                    }
                // Custom, Normal and any undefined value are treated as supported.
                default:
                    return true;
            }
        }
        #endregion Support code

        #region UI actions 


        /// <summary>
        /// UI triggers check that the trigger parameter exists and otherwise do nothing. They fire
        /// the same parameters that Subscribe listens to for the corresponding DocFired events.
        /// </summary>
        public void triggerCantVentilate()
        {
            if (!_params.IsNull(ParameterName.CantVentilate))
                _params.TriggerEvent(ParameterName.CantVentilate);
        }

        public void triggerCantIntubate()
        {
            if (!_params.IsNull(ParameterName.CantIntubate))
                _params.TriggerEvent(ParameterName.CantIntubate);
        }

        public void triggerPneumothoraxWithResistance()
        {
            if (!_params.IsNull(ParameterName.BilateralTensionPneumothorax))
                _params.TriggerEvent(ParameterName.BilateralTensionPneumothorax);
        }
        public void triggerPneumothoraxWithResistanceLeft()
        {
            if (!_params.IsNull(ParameterName.LeftSidedTensionPneumothorax))
                _params.TriggerEvent(ParameterName.LeftSidedTensionPneumothorax);
        }
        public void triggerPneumothoraxWithResistanceRight()
        {
            if (!_params.IsNull(ParameterName.RightSidedTensionPneumothorax))
                _params.TriggerEvent(ParameterName.RightSidedTensionPneumothorax);
        }

        /// <summary>
        /// Fires the reset trigger that ResetAllDoc forwards as ResetAllDocFired.
        /// </summary>
        public void triggerResetAll()
        {
            if (!_params.IsNull(ParameterName.ResetAll))
                _params.TriggerEvent(ParameterName.ResetAll);
        }

        /// <summary>
        /// Closing the airway is expressed only through the tongue fallback parameter.
        /// </summary>
        public void setAirwayClosed(bool enable)
        {
            TongueFallback = enable;
        }
        #endregion UI actions
    }
}
