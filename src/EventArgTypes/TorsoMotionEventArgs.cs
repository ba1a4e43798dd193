/*
 * Immutable event data holding one int torso motion value. The property widens it to double, so
 * readers always get a whole number.
 */
#region

using System;

#endregion

namespace SimulatorService.EventArgTypes
{
    public class TorsoMotionEventArgs : EventArgs
    {
        private readonly int torsoMotionValue;

        public double TorsoMotionValue => torsoMotionValue;

        public TorsoMotionEventArgs(int torsoMotionValue)
        {
            this.torsoMotionValue = torsoMotionValue;
        }
    }
}
