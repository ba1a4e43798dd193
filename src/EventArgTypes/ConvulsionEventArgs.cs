/*
 * Event payload holding one convulsion type as a string, set in the constructor and never changed
 * afterwards.
 */
using System;

namespace SimulatorService.EventArgTypes
{
    public class ConvulsionEventArgs : EventArgs
    {
        private string currentConvulsionType;

        public string CurrentConvulsionType { get { return currentConvulsionType; } }

        public ConvulsionEventArgs(string currentConvulsionType)
        {
            this.currentConvulsionType = currentConvulsionType;
        }
    }
}
