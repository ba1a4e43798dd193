/*
 * Exposes two boolean simulator parameters, fontanelle fullness and liver enlargement, as
 * properties, setters and change events. Initialize subscribes a handler for each; a handler
 * re-reads its property and raises the matching event, and TriggerEventsWithInitialState calls
 * both handlers to push current values. There is no initialized flag: the properties read the
 * store directly at any time, and the constructor stores the given parameters object as is.
 */
using SimulatorApi;
using SimulatorService.Events;
using System;
using System.Windows.Forms;

namespace SimulatorService
{
    public class MiscService
    {
        private readonly ISimulatorParameters _params;
        public bool FontanelleIsFull => _params.ReadBool(ParameterName.FontanelleIsFull);
        public event EventListener<bool> FontanelleChanged;

        public bool EnlargedLiver => _params.ReadBool(ParameterName.EnlargedLiver);
        public event EventListener<bool> EnlargedLiverChanged;
        
        public MiscService(ISimulatorParameters parameters)
        {
            _params = parameters;
        }

        public void Initialize()
        {
            Subscribe();
        }

        private void Subscribe()
        {
            _params.Subscribe(ParameterName.FontanelleIsFull, OnFontanelleChanged);
            _params.Subscribe(ParameterName.EnlargedLiver, OnEnlargedLiverChanged);
        }

        public void SetFontanelleIsFull(bool isFull)
        {
            _params.Write(ParameterName.FontanelleIsFull, isFull);
        }

        public void SetEnlargedLiver(bool isEnlarged)
        {
            _params.Write(ParameterName.EnlargedLiver, isEnlarged);
        }

        public void TriggerEventsWithInitialState()
        {
            // Both handlers ignore sender and args and re-read the store, so these arguments only
            // satisfy the handler signature.
            OnFontanelleChanged(this, EventArgs.Empty);
            OnEnlargedLiverChanged(this, EventArgs.Empty);
        }

        private void OnFontanelleChanged(object sender, EventArgs e)
        {
            // Raises the value currently in the store, not one carried by the change notification.
            FontanelleChanged?.Invoke(FontanelleIsFull);
        }

        private void OnEnlargedLiverChanged(object sender, EventArgs e)
        {
            EnlargedLiverChanged?.Invoke(EnlargedLiver);
        }
    }
}
