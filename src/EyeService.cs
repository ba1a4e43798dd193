using System;
using System.Threading;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorApi;
using SimulatorService.Events;

using EyelidStatus = Zalrevel.ScenarioFileLib.Enumerations.EyelidStatusEnum;
using LightSensitivity = Zalrevel.ScenarioFileLib.Enumerations.EyeLightSensitivityEnum;

namespace SimulatorService
{
    /// <summary>
    /// Service for the SAPS eye module.
    /// All data is stored in the shared parameters file.
    /// A ScenarioRuntime or DOC3000&gt; is expected to store new eye states in said parameters file.
    /// </summary>
    public class EyeService
    {
        #region Nested enums /////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Represents one eye
        /// </summary>
        public enum Eye
        {
            LEFT = 0,
            RIGHT
        }

        /// <summary>
        /// Which eye the doc is currently trying to examine
        /// </summary>
        public enum BlinkSignal
        {
            RESET = -1,
            LEFT = 0,
            RIGHT,
            BOTH_EYES
        }

        /// <summary>
        /// How the eyes shall be blinking
        /// </summary>
        public enum BlinkingFrequency
        {
            OFF = 0,
            INFREQUENTLY,
            NORMAL,
            FREQUENTLY,
            SEIZURE,
            ONELEFT,
            ONERIGHT,
            ONEBOTH
        }

        /// <summary>
        /// The size a pupil can be
        /// </summary>
        public enum PupilSize
        {
            SMALL = 0,
            MEDIUM,
            BIG
        }

        /// <summary>
        /// The size a pupil can be overriden to use
        /// </summary>
        public enum PupilSizeOverride
        {
            /// <summary>
            /// These values are written as raw ints to the override parameters; they sit inside the
            /// ranges PupilSizeFromInt maps back, so 1 reads as small, 3 as medium and 6 as big.
            /// </summary>
            SMALL =  1,
            MEDIUM = 3,
            BIG =    6
        }
        /// <summary>
        /// Specifies the type of speeds of the papillae and if it is enabled.
        /// </summary>
        public enum PapillaeSpeed
        {
            None = -1,
            Normal = 0,
            Slow = 1

        }

        #endregion ////////////////////////////////////////////////////////////////////////////////


        #region Events ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Event that triggers whenever a light begins to shine into an eye.   
        /// Also triggers when initially querying the state that a light is 
        /// currently shining into an eye
        /// </summary>
        public event        EventListener<Eye>                                                ExaminationStarted;

        /// <summary>
        /// Event that triggers whenever a light stops shining into an eye
        /// </summary>
        public event        EventListener                                                     ExamimationStopped;

        /// <summary>
        /// Event that triggers whenever the blinking frequency changes
        /// </summary>
        public event        EventListener<BlinkingFrequency>                                  BlinkingFrequencyChanged;

        /// <summary>
        /// Event that triggers when the eyes shutdown command changes
        /// </summary>
        public event        EventListener<bool>                                               ShutdownChanged;

        /// <summary>
        /// Event that triggers whenever the pupils link
        /// </summary>
        public event        EventListener                                                     PupilsLinked;

        /// <summary>
        /// Event that triggers whenever the pupils unlink.
        /// </summary>
        public event        EventListener                                                     PupilsUnlinked;

        /// <summary>
        /// Event that triggerse whenever the <see cref="BlinkSignal"/> changes
        /// </summary>
        public event        EventListener<BlinkSignal>                                        Blinked;
        
        /// <summary>
        /// Event that triggers whenever the light sensitivity of the eyes change
        /// </summary>
        public event EventListener<LightSensitivity> LightSensivityChanged;
        
        /// <summary>
        /// Event that triggers whenever the eyelid status changes
        /// </summary>
        public event EventListener<EyelidStatus> LidStatusChanged;

        /// <summary>
        /// Event that triggers whenever the pupil size of an eye changes
        /// </summary>
        public event EventListener<Eye, PupilSize> PupilSizeChanged;

        /// <summary>
        /// Event that triggers whenever the eyes are opened or closed
        /// </summary>
        public event EventListener<Eye, bool> EyeOpened;

        /// <summary>
        /// Event that triggers whenever the eyes are halfway open or closed
        /// </summary>
        public event EventListener<bool> HalfWayOpened;

        /// <summary>
        /// Event that Triggers when the papillae speed is changed
        /// </summary>
        public event EventListener<PapillaeSpeed> PapillaeSpeedChanged;
        #endregion ///////////////////////////////////////////////////////////////////////////////


        #region Properties ////////////////////////////////////////////////////////////////////////

        private readonly ISimulatorParameters _params;

        /// <summary>
        /// Is the eye module currently shutdown?
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool ShutDown { get; private set; }

        public bool SupportsEyelidStatus { get { return _params.Contains(ParameterName.EyelidStatus); } }
        public bool SupportsLightSensitivity { get { return _params.Contains(ParameterName.LightSensitivity);} }

        #region Parameter namenmapping properties

        // ReSharper disable once MemberCanBePrivate.Global
        public bool LinkedPupils { get { return _params.ReadBool(ParameterName.SAPSLinkedPupils); } }
        // ReSharper disable once MemberCanBePrivate.Global
        public string EyelidStatus { get { return _params.ReadString(ParameterName.EyelidStatus); } }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool LeftEyeOpen { get { return _params.ReadBool(ParameterName.OpenEyesLeft); } }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool RightEyeOpen { get { return _params.ReadBool(ParameterName.OpenEyesRight); } }

        public bool HalfWayOpen { get { return _params.ReadBool(ParameterName.HalfWayOpen); } }

        #endregion

        public EyelidStatus LidStatus { get; private set; } = EyelidStatusEnum.CLOSED;

        public BlinkSignal LatestBlinkSignal { get; private set; } = BlinkSignal.RESET;

        #endregion ////////////////////////////////////////////////////////////////////////////////


        #region Constructors //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="parameters">The parameter file to be used.
        /// If left at default value - the singleton parameters file is used. </param>
        public EyeService(ISimulatorParameters parameters = null)
        {
            _params = parameters ?? global::SimulatorApi.SimulatorApi.Parameters;
        }

        #endregion ////////////////////////////////////////////////////////////////////////////////


        #region Public methods ////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Should be called once a listener is subscribed to and ready to receive events
        /// </summary>
        public void Initialize()
        {
            // Subscribes to the store; it has no guard, so each call adds another set of handlers.
            Subscribe();
        }

        #region Methods to subscribe to state changes ------------------------

        void Subscribe()
        {
            _params.Subscribe(ParameterName.LightInEyes, OnLightInEyesChanged);
            _params.Subscribe(ParameterName.BlinkingFrequenzy, OnBlinkingFrequencyChanged);
            // These two subscriptions pass true as the last argument, unlike the others in this
            // list.
            _params.Subscribe(ParameterName.EyesShutdown, OnEyesShutdownChanged, EventType.OnChanged, true);
            _params.Subscribe(ParameterName.SAPSLinkedPupils, OnLinkedPupilsChanged, EventType.OnChanged, true);
            _params.Subscribe(ParameterName.SAPSBlinkEyeCommand, OnBlinkSignalStateChanged);
            _params.Subscribe(ParameterName.SAPSBlinkEyeCommandLocal, OnBlinkSignalLocalStateChanged);
            _params.Subscribe(ParameterName.LightSensitivity, OnLightSensitivityChanged);
            _params.Subscribe(ParameterName.EyelidStatus, OnLidStatusChanged);
            _params.Subscribe(ParameterName.CurrentPupilSizeLeftDoc, OnLeftPupilSizeChanged);
            _params.Subscribe(ParameterName.CurrentPupilSizeRightDoc, OnRightPupilSizeChanged);
            _params.Subscribe(ParameterName.OpenEyesLeft, OnOpenEyesLeft);
            _params.Subscribe(ParameterName.OpenEyesRight, OnOpenEyesRight);
            _params.Subscribe(ParameterName.HalfWayOpen, OnHalfWayOpen);
            _params.Subscribe(ParameterName.ReducedPapillaeSpeedMode, OnReducedPapillaeSpeedChange);
            _params.Subscribe(ParameterName.NoPupilResponseLeftEye, OnNoPupilResponseAnyEye);
            _params.Subscribe(ParameterName.NoPupilResponseRightEye, OnNoPupilResponseAnyEye);
        }

        #endregion -----------------------------------------------------------

        /// <summary>
        /// Triggers events with the initial values for the eye status.  
        /// This includes:  
        /// - Lid status
        /// - Light sensitivity
        /// - Blinking frequency
        /// - Pupil sizes
        /// - Open eyes
        /// - Papillae speed
        /// </summary>
        public void TriggerEventsWithInitialState()
        {
            RefreshLidStatus();
            RefreshLightSensitivity();
            RefreshBlinkingFrequency();

            // Pupil size events
            OnLeftPupilSizeChanged( null, null );
            OnRightPupilSizeChanged( null, null );

            // Open eyes
            OnOpenEyesLeft( null, null );
            OnOpenEyesRight( null, null );
            OnHalfWayOpen( null, null );

            // Papillae speed event
            OnNoPupilResponseAnyEye(null, null);

        }

        /// <summary>
        /// Triggers an update of the eye lid status by triggering an even containing the current status
        /// </summary>
        public void RefreshLidStatus()
        {
            if (SupportsEyelidStatus)
            {
                OnLidStatusChanged( null, null );
            }
        }

        /// <summary>
        /// Triggers an update of the eye light sensitivity by triggering an even containing the current status
        /// </summary>
        public void RefreshLightSensitivity()
        {
            if (SupportsLightSensitivity)
            {
                OnLightSensitivityChanged(null, null);
            }
        }
        
        /// <summary>
        /// Triggers an update of the blinking frequency by triggering an even containing the current status
        /// </summary>
        public void RefreshBlinkingFrequency()
        {
            OnBlinkingFrequencyChanged( null, null );
        }

        #region Methods to change eye states ---------------------------------

        /// <summary>
        /// Closes the eye or eyes given by the specified parameter.
        /// Defaults to resetting opened eyes.
        /// </summary>
        public void Blink( BlinkSignal signal = BlinkSignal.RESET )
        {
            switch ( signal )
            {                
                case BlinkSignal.RESET:
                    // A reset writes ResetOpenEyes, while the eye-specific blinks write
                    // SAPSBlinkEyeCommand with 0, 1 or 2, matching the BlinkSignal values.
                    _params.Write(ParameterName.ResetOpenEyes, 0);
                    break;
                case BlinkSignal.LEFT:
                    _params.Write(ParameterName.SAPSBlinkEyeCommand, 0);
                    break;
                case BlinkSignal.RIGHT:
                    _params.Write(ParameterName.SAPSBlinkEyeCommand, 1);
                    break;
                case BlinkSignal.BOTH_EYES:
                    _params.Write(ParameterName.SAPSBlinkEyeCommand, 2);
                    break;
            }

        }

        /// <summary>
        /// Overrides the size of a given eye
        /// </summary>
        /// <param name="eye">The eye to change</param>
        /// <param name="size">The new size</param>
        // ReSharper disable once MemberCanBePrivate.Global
        public void SetPupilSize(Eye eye, PupilSizeOverride size)
        {

            ParameterName paramName = eye == Eye.LEFT ? ParameterName.DocOverridePupilSizeLeft : ParameterName.DocOverridePupilSizeRight;
            _params.Write(paramName, (int) size);

            //Force the left eye to change aswell if in linked mode
            if (eye == Eye.RIGHT && LinkedPupils)
            {
                SetPupilSize(Eye.LEFT, size );
            }
        }

        /// <summary>
        /// Changes the blinking frequency
        /// </summary>
        public void SetBlinkingFrequency( BlinkingFrequency frequency )
        {
            switch ( frequency )
            {
                case BlinkingFrequency.OFF:
                    _params.Write(ParameterName.OverrideBlinkingFrequenzy, 0);
                    break;
                case BlinkingFrequency.INFREQUENTLY:
                    _params.Write(ParameterName.OverrideBlinkingFrequenzy, 1);                    
                    break;
                case BlinkingFrequency.NORMAL:
                    _params.Write(ParameterName.OverrideBlinkingFrequenzy, 2);
                    break;
                case BlinkingFrequency.FREQUENTLY:
                    _params.Write(ParameterName.OverrideBlinkingFrequenzy, 3);
                    break;
                case BlinkingFrequency.SEIZURE:
                    _params.Write(ParameterName.OverrideBlinkingFrequenzy, 4);
                    break;
                // The ONE* values trigger a single blink and leave the stored frequency as it is.
                case BlinkingFrequency.ONELEFT:
                    Blink(BlinkSignal.LEFT);
                    break;
                case BlinkingFrequency.ONERIGHT:
                    Blink(BlinkSignal.RIGHT);
                    break;
                case BlinkingFrequency.ONEBOTH:
                    Blink(BlinkSignal.BOTH_EYES);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("frequency", frequency, null);
            }

        }

        /// <summary>
        /// Sets the current blinking mode. (e.g. "opened")
        /// </summary>        
        public void SetLidStatus( EyelidStatus status )
        {
            SetLidStatus(EyelidStatusEnumToString(status));
        }

        /// <summary>
        /// Sets the current blinking mode. (e.g. "opened")
        /// </summary>
        /// <param name="blinkingMode">The blinking mode to set</param>        
        public void SetLidStatus( string blinkingMode )
        {
            _params.Write(ParameterName.EyelidStatus, blinkingMode);
        }

        /// <summary>
        /// Sets the light sensitivity (e.g. "+++")
        /// </summary>
        /// <param name="sensitivity">What the new light sensitivity should be</param>
        public void SetLightSensitivity(string sensitivity)
        {
            _params.Write(ParameterName.LightSensitivity, sensitivity);
        }
        
        /// <summary>
        /// Links the pupil contraction/dilation together 
        /// </summary>
        public void LinkPupils()
        {
            _params.Write(ParameterName.SAPSLinkedPupils, 1);
        }

        /// <summary>
        /// Unlinks the pupil contraction/dilation
        /// </summary>
        public void UnlinkPupils()
        {
            _params.Write(ParameterName.SAPSLinkedPupils, 0);
        }

        /// <summary>
        /// Resets the eyes to their normal behaviour
        /// </summary>
        public void Reset()
        {
            _params.Write(ParameterName.SAPSResetEyesCommand, 1);
        }

        #endregion -----------------------------------------------------------

        /// <summary>
        /// Resets the value of the latest blink signal
        /// </summary>
        public void ResetLastestBlinkSignal()
        {
            LatestBlinkSignal = BlinkSignal.RESET;
        }

        /// <summary>
        /// Easter egg: when lights shine into an open eye and the patient has signs and symptoms
        /// of intracranial pressure, the patient may sneeze and close their eyes.
        /// </summary>
        public void CloseEyesOnSneeze_EasterEgg()
        {
            ThreadPool.QueueUserWorkItem( o => sneeze() );
        }

        #region Static helper methods ----------------------------------------

        /// <summary>
        /// Converts a raw pupil size value to a <see cref="PupilSize"/>
        /// </summary>
        public static PupilSize PupilSizeFromInt(int value)
        {
            // Raw sizes of 6 and above read as big and 2 and below as small, so only 3 to 5 give
            // medium; for example 1 is small, 4 is medium and 7 is big.
            if ( value >= 6 )
            {
                return PupilSize.BIG;
            }
            if ( value <= 2 )
            {
                return PupilSize.SMALL;
            }
            return PupilSize.MEDIUM;
        }

        /// <summary>
        /// Static function to convert int to a "safe" override PupilSize value
        /// </summary>
        public static PupilSizeOverride PupilSizeToOverride( int size)
        {
            // Only 0 to 2 are valid PupilSize values, so anything else falls back to medium
            // instead of reaching the throwing switch below.
            if(size>=0 && size<=2)
                return PupilSizeToOverride( (PupilSize)size);
            return PupilSizeOverride.MEDIUM;
        }

        /// <summary>
        /// Static function to convert PupilSize value to a "safe" override PupilSize value
        /// </summary>
        public static PupilSizeOverride PupilSizeToOverride( PupilSize size )
        {
            switch ( size )
            {
                case PupilSize.SMALL:
                    return PupilSizeOverride.SMALL;
                case PupilSize.MEDIUM:
                    return PupilSizeOverride.MEDIUM;
                case PupilSize.BIG:
                    return PupilSizeOverride.BIG;
                default:
                    throw new ArgumentOutOfRangeException("size", size, null);
            }
        }

        #endregion -----------------------------------------------------------

        #endregion ////////////////////////////////////////////////////////////////////////////////


        #region Private methods ///////////////////////////////////////////////////////////////////

        #region State change event handlers

        private void OnLightInEyesChanged( object sender, EventArgs args )
        {
            switch ( _params.ReadInt(ParameterName.LightInEyes) )
            {
                case 0:
                    ExamimationStopped?.Invoke();
                    break;
                case 1:
                    ExaminationStarted?.Invoke(Eye.LEFT);
                    break;
                case 2:
                    ExaminationStarted?.Invoke(Eye.RIGHT);
                    break;
            }
        }

        private void OnBlinkingFrequencyChanged( object sender, EventArgs args )
        {
            int frequency = _params.ReadInt(ParameterName.BlinkingFrequenzy);

            // Values the store holds that are not defined in BlinkingFrequency fall back to NORMAL
            // instead of being cast through.
            BlinkingFrequency f = Enum.IsDefined(typeof(BlinkingFrequency), frequency) ? (BlinkingFrequency) frequency : BlinkingFrequency.NORMAL;
            BlinkingFrequencyChanged?.Invoke(f);
        }


        private void OnEyesShutdownChanged( object sender, EventArgs args )
        {
            int shutdown = _params.ReadInt(ParameterName.EyesShutdown);

            ShutDown = shutdown > 0;
            ShutdownChanged?.Invoke(ShutDown);
        }

        private void OnLinkedPupilsChanged( object sender, EventArgs args )
        {
            if ( _params.ReadInt(ParameterName.SAPSLinkedPupils) == 0 )
            {
                PupilsUnlinked?.Invoke();
            }
            else
            {
                PupilsLinked?.Invoke();
            }
        }        

        private void OnAnyBlinkSignalStateChanged( ParameterName param )
        {
            // The raw int is cast without a range check, so values outside the enum are kept as
            // LatestBlinkSignal and passed on to Blinked.
            BlinkSignal signal = (BlinkSignal) _params.ReadInt(param );

            // RESET never overwrites the latest signal, so LatestBlinkSignal keeps the last real
            // blink until ResetLastestBlinkSignal is called.
            if ( signal != BlinkSignal.RESET )
            {
                LatestBlinkSignal = signal;
            }

            if ( !ShutDown && signal != BlinkSignal.RESET )
            {
                //Dont trigger the blink event if the eyes have been shut down
                Blinked?.Invoke(signal);
            }

        }

        private void OnBlinkSignalStateChanged( object sender, EventArgs args )
        {
            OnAnyBlinkSignalStateChanged( ParameterName.SAPSBlinkEyeCommand );
            // The blinking frequency is re-announced after each remote blink command, but not
            // while the eyes are shut down.
            if ( !ShutDown )
            {
                RefreshBlinkingFrequency();
            }
        }

        private void OnBlinkSignalLocalStateChanged( object sender, EventArgs args )
        {
            OnAnyBlinkSignalStateChanged( ParameterName.SAPSBlinkEyeCommandLocal );
        }

        private void OnLightSensitivityChanged(object sender, EventArgs e)
        {
            LightSensitivity sensitivity = EyeLightSensitivityEnumFromString(_params.ReadString(ParameterName.LightSensitivity));
            LightSensivityChanged?.Invoke(sensitivity);
        }

        private void OnLidStatusChanged( object sender, EventArgs args )
        {
            var lidStatus = _params.ReadString(ParameterName.EyelidStatus);
            LidStatus = EyelidStatusEnumFromString(lidStatus);
            LidStatusChanged?.Invoke(LidStatus);
        }

        private void OnAnyPupilSizeChanged( Eye eye, ParameterName parameterName )
        {
            int pupilSizeValue = _params.ReadInt(parameterName);

            PupilSize size = PupilSizeFromInt(pupilSizeValue);
            PupilSizeChanged?.Invoke(eye, size);

            //Adjust the size of the papillae as well.
            OnNoPupilResponseAnyEye( null, null );
        }

        private void OnLeftPupilSizeChanged( object sender, EventArgs args )
        {
            OnAnyPupilSizeChanged( Eye.LEFT, ParameterName.CurrentPupilSizeLeftDoc );
        }


        private void OnRightPupilSizeChanged( object sender, EventArgs args )
        {
            OnAnyPupilSizeChanged( Eye.RIGHT, ParameterName.CurrentPupilSizeRightDoc );
        }

        private void OnOpenEyes( Eye eye, ParameterName paramName )
        {
            // While shut down, open or close changes are dropped and not replayed later;
            // TriggerEventsWithInitialState also raises nothing for them in that state.
            if ( ShutDown )
            {
                return;
            }

            bool openEyes = _params.ReadInt(paramName) == 1;
            EyeOpened?.Invoke(eye, openEyes);
        }

        private void OnOpenEyesLeft( object sender, EventArgs args )
        {
            OnOpenEyes( Eye.LEFT, ParameterName.OpenEyesLeft );
        }

        private void OnOpenEyesRight( object sender, EventArgs args )
        {
            OnOpenEyes( Eye.RIGHT, ParameterName.OpenEyesRight );
        }

        private void OnHalfWayOpen(object sender, EventArgs e)
        {
            bool halfWayOpened = _params.ReadInt(ParameterName.HalfWayOpen) == 1;
            HalfWayOpened?.Invoke(halfWayOpened);
        }

        private void OnReducedPapillaeSpeedChange( object sender, EventArgs args )
        {
            PupilSize left = PupilSizeFromInt(_params.ReadInt(ParameterName.CurrentPupilSizeLeftDoc));
            PupilSize right = PupilSizeFromInt(_params.ReadInt(ParameterName.CurrentPupilSizeRightDoc));

            //Have the opportunity to turn off the papillae blinking
            if (left == PupilSize.SMALL && right == PupilSize.SMALL)
            {
                PapillaeSpeedChanged?.Invoke(PapillaeSpeed.None);
            }
            else
            {
                // The stored mode is cast without a check, so values other than -1, 0 and 1 pass
                // through as undefined PapillaeSpeed values.
                PapillaeSpeed state = (PapillaeSpeed)_params.ReadInt(ParameterName.ReducedPapillaeSpeedMode);
                PapillaeSpeedChanged?.Invoke(state);
            }
        }

        private void OnNoPupilResponseAnyEye( object sender, EventArgs args )
        {
            bool left = _params.ReadBool(ParameterName.NoPupilResponseLeftEye);
            bool right = _params.ReadBool(ParameterName.NoPupilResponseRightEye);
                       
            //Set blinking to None
            if (left || right)
            {
                PapillaeSpeedChanged?.Invoke(PapillaeSpeed.None);
            }
            else
            {
                //Adjust the papillae speed in case no pupil reflexes were present
                OnReducedPapillaeSpeedChange( sender, args );
            }
        }

        #endregion /////////////////////

        /// <summary>
        /// Runs on a thread-pool thread and blocks it for about 1.9 s; writes from other threads in
        /// that time can be overwritten by the final restore.
        /// </summary>
        private void sneeze()
        {
            // The lid status string is saved first so it can be restored after the close and open
            // sequence.
            string currentBlinkStatus = EyelidStatus;
            SetLidStatus(EyelidStatusEnum.CLOSED);
            Thread.Sleep( 1500 );
            SetLidStatus(EyelidStatusEnum.OPENED);
            Thread.Sleep( 400 );
            SetLidStatus( currentBlinkStatus );
        }

        #endregion ////////////////////////////////////////////////////////////////////////////////
        
    }
}
