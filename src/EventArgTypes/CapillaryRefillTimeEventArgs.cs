/*
 * Event payload for capillary refill time: an enabled flag plus one refill time for the sternum
 * and one for the left hand, all set once in the constructor and read through getter-only
 * properties.
 */
using System;

namespace SimulatorService.EventArgTypes
{
    public class CapillaryRefillTimeEventArgs : EventArgs
    {
        private bool _isEnabled;
        private double _refillTimeSternum;
        private double _refillTimeLeftHand;

        public bool IsEnabled { get { return _isEnabled; } }
        public double CapillaryRefillTimeSternum { get { return _refillTimeSternum; } }
        public double CapillaryRefillTimeLeftHand { get { return _refillTimeLeftHand; } }

        public CapillaryRefillTimeEventArgs(bool isEnabled, double capillaryRefillTimeSternum, double capillaryRefillTimeLeftHand)
        {
            _isEnabled = isEnabled;
            _refillTimeSternum = capillaryRefillTimeSternum;
            _refillTimeLeftHand = capillaryRefillTimeLeftHand;
        }
    }
}
