using System;
using SimulatorApi;
using SimulatorService.EventArgTypes;

namespace SimulatorService
{	
	public class SecretionService
	{
		private readonly ISimulatorParameters parameters;

        /// <summary>
        /// Uses the standard EventHandler pattern, unlike the EventListener events of the other
        /// services.
        /// </summary>
        public event EventHandler<SecretionsEventArgs> SecretionsChanged;

		#region Properties ---------------------------------------------------

		/// <summary>
		/// Are secretions from the eyes enabled?
		/// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
	    public bool EyesEnabled { get { return parameters.ReadBool(ParameterName.SecretionsEyes); } }
        /// <summary>
        /// Are secretions from the ears enabled?
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool EarsEnabled { get { return parameters.ReadBool(ParameterName.SecretionsEars); } }
        /// <summary>
        /// Are secretions from the nose enabled?
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool NoseEnabled { get { return parameters.ReadBool(ParameterName.SecretionsNose); } }
        /// <summary>
        /// Are secretions from the mouth enabled?
        /// </summary>
        public bool MouthEnabled { get { return parameters.ReadBool(ParameterName.SecretionsMouth); } }
        /// <summary>
        /// Is froth enabled?
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool FrothEnabled { get { return parameters.ReadBool(ParameterName.SecretionsFroth); } }
        /// <summary>
        /// How urine is flowing
        /// </summary>
        /// <returns>None, Light or Heavy</returns>
        // ReSharper disable once MemberCanBePrivate.Global
        public string UrineFlowType { get { return parameters.ReadString(ParameterName.SecretionsUrine); } }
        /// <summary>
        /// Is the patient bleeding, is urinating and such - (/autoleak is on)
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool HasFluids { get { return parameters.ReadBool(ParameterName.HasFluids); } }
        /// <summary>
        /// How much does the patient sweat?  
        /// Usually from  the basal temperature  
        /// Set in range 0 - 2
        /// 0: Disabled, 1: Little (17.4 degrees basal temperature), 2: Much (360 degrees basal temperature)
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public int SweatAmount { get { return parameters.ReadInt( ParameterName.SecretionsSweatAmount); } }

		#endregion /////////////////////////////////////////////////////////////
		
		#region Constructors -------------------------------------------------

		/// <summary>
		/// A null argument falls back to the shared SimulatorApi parameter store.
		/// </summary>
		public SecretionService( ISimulatorParameters parameters = null )
		{
			this.parameters = parameters ?? SimulatorApi.SimulatorApi.Parameters;
		}

		#endregion /////////////////////////////////////////////////////////////
		
		#region Public methods -----------------------------------------------

		/// <summary>
		/// Needs to be called once a subscriber is attached and ready to receive events
		/// </summary>
		public void Initialize()
		{
			Subscribe();
		}

		private void Subscribe()
		{
			parameters.Subscribe(ParameterName.SecretionsEyes, OnSecretionsChanged);
			parameters.Subscribe(ParameterName.SecretionsSweatAmount, OnSecretionsChanged);
			parameters.Subscribe(ParameterName.SecretionsEars, OnSecretionsChanged );
			parameters.Subscribe(ParameterName.SecretionsNose, OnSecretionsChanged);
			parameters.Subscribe(ParameterName.SecretionsMouth, OnSecretionsChanged );
			parameters.Subscribe(ParameterName.SecretionsFroth, OnSecretionsChanged );
			parameters.Subscribe(ParameterName.SecretionsUrine, OnSecretionsChanged );
			parameters.Subscribe(ParameterName.HasFluids, OnSecretionsChanged );
		}

	    /// <summary>
	    /// Sets one or more secretion values - null values are ignored
	    /// </summary>
	    public void SetSecretionValues(
		        bool? eyesEnabled = null,
		        bool? earsEnabled = null,
		        bool? noseEnabled = null,
		        bool? mouthEnabled = null,
		        bool? frothEnabled = null,
		        string urineFlowType = null,
		        int? sweatAmount = null
		    )
	    {
	        // A null argument leaves its parameter unchanged, so callers can update only some of
	        // the fields. HasFluids has no setter here.
	        if ( eyesEnabled != null )
	        {
	            parameters.Write(ParameterName.SecretionsEyes, eyesEnabled.Value );
	        }
	        if ( earsEnabled != null )
	        {
	            parameters.Write( ParameterName.SecretionsEars, earsEnabled.Value );
	        }
	        if ( noseEnabled != null )
	        {
                parameters.Write(ParameterName.SecretionsNose, noseEnabled.Value);
	        }
	        if ( mouthEnabled != null )
	        {
                parameters.Write(ParameterName.SecretionsMouth, mouthEnabled.Value );
	        }
	        if ( frothEnabled != null )
	        {
                parameters.Write(ParameterName.SecretionsFroth, frothEnabled.Value);
	        }
	        if ( urineFlowType != null )
	        {
                parameters.Write(ParameterName.SecretionsUrine, urineFlowType);
	        }
	        if ( sweatAmount!= null)
	        {
                parameters.Write(ParameterName.SecretionsSweatAmount, sweatAmount.Value );
	        }
	    }


		/// <summary>
		/// Triggers events with the initial state of the secretion module
		/// </summary>
		public void TriggerEventsWithInitialState()
		{
			// Passes this and EventArgs.Empty rather than nulls; the handler ignores both.
			OnSecretionsChanged( this, EventArgs.Empty );
		}

		#endregion /////////////////////////////////////////////////////////////
		
		#region Private methods ----------------------------------------------

		/// <summary>
		/// A change to any one secretion parameter raises a full snapshot of all values.
		/// </summary>
		private void OnSecretionsChanged( object sender, EventArgs args )
		{
			SecretionsChanged?.Invoke( this, GetCurrentSecretions() );
		}

		/// <summary>
		/// Any amount above zero counts as sweating; zero or a negative value means disabled.
		/// </summary>
		public static bool IsSweatEnabled(int sweatAmount)
		{
			return sweatAmount > 0 ;
		}

		private SecretionsEventArgs GetCurrentSecretions()
		{
			return new SecretionsEventArgs(
				EyesEnabled,
				IsSweatEnabled(SweatAmount),
				EarsEnabled,
				NoseEnabled,
				MouthEnabled,
				FrothEnabled,
				UrineFlowType,
				HasFluids,
				SweatAmount
				);
		}

		#endregion /////////////////////////////////////////////////////////////
	}
}
