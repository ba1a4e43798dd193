using System;
using SimulatorApi;
using SimulatorService.Events;

namespace SimulatorService
{
    /// <summary>
    /// Determines if the simulation is in patient case mode, 
    /// and the state of hte simulatino (paused/playing/stopped)
    /// </summary>
    public class SessionService
    {

        private readonly ISimulatorParameters _params;

        /// <summary>
        /// Is the simulation running in patient case mode?
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsPatientCase => _params.ReadBool(ParameterName.EnableAutomaticMode);

        /// <summary>
        /// Has the simulation been started?
        /// </summary>
        public event EventListener<bool> SimulationStartChanged;

        /// <summary>
        /// Is the simulation paused?
        /// </summary>
        public event EventListener<bool> SimulationPauseChanged;

        public bool IsSimulationPaused => _params.ReadBool(ParameterName.PauseSimulation);

        public SessionService(ISimulatorParameters parameters = null)
        {
            _params = parameters ?? global::SimulatorApi.SimulatorApi.Parameters;
        }

        /// <summary>
        /// Each call subscribes again, so repeated calls raise each event more than once.
        /// </summary>
        public void Initialize()
        {
            Subscribe();
        }

        private void Subscribe()
        {
            _params.Subscribe(ParameterName.StartedSimulation, OnStartedSimulation);
            _params.Subscribe(ParameterName.PauseSimulation, OnPausedSimulation);
        }
              
        /// <summary>
        /// Raises start before pause, so listeners see the start state first.
        /// </summary>
        public void TriggerEventsWithInitialState()
        {
            OnStartedSimulation(null, null);
            OnPausedSimulation(null, null);
        }

        /// <summary>
        /// The handlers ignore their arguments, which lets the initial-state call pass nulls.
        /// </summary>
        private void OnStartedSimulation(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool startedSimulation = _params.ReadBool(ParameterName.StartedSimulation);

            this.SimulationStartChanged?.Invoke(startedSimulation);
        }

        private void OnPausedSimulation(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool pauseSimulation = _params.ReadBool(ParameterName.PauseSimulation);

            SimulationPauseChanged?.Invoke(pauseSimulation);
        }

    }
}
