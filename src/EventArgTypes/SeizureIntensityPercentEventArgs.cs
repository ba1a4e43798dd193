/*
 * Immutable event data carrying one seizure intensity as an int percentage. The constructor stores
 * it as given, with no range check.
 */
#region

using System;

#endregion

namespace SimulatorService.EventArgTypes
{
    public class SeizureIntensityPercentEventArgs : EventArgs
    {
        private readonly int currentSeizureIntensity_Percent;

        public int CurrentSeizureIntensity_Percent => currentSeizureIntensity_Percent;

        public SeizureIntensityPercentEventArgs(int currentSeizureIntensity_Percent)
        {
            this.currentSeizureIntensity_Percent = currentSeizureIntensity_Percent;
        }
    }
}
