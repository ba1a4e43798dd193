/*
 * Event payload holding the current muscle tone as a string, set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace SimulatorService.EventArgTypes
{
    public class MuscleToneEventArgs : EventArgs
    {
        private string currentMuscleToneValue;

        public string CurrentMuscleToneValue { get { return currentMuscleToneValue; } }

        public MuscleToneEventArgs(string currentMuscleToneValue)
        {
            this.currentMuscleToneValue = currentMuscleToneValue;
        }
    }
}
