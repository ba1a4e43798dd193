/*
 * Event data for the uterus: a massage response and two tone integers. Unlike the other event data
 * types here, its properties have public setters, so a handler can change the values after
 * construction.
 */
#region

using System;
using static Zalrevel.ScenarioFileLib.Enumerations;

#endregion

namespace SimulatorService.EventArgTypes
{
    public class UterusEventArgs : EventArgs
    {
        public UterusMassageResponseEnum UterusMassageResponse { get; set; }
        public int UterusTone { get; set; }
        public int UterusActualTone { get; set; }

        public UterusEventArgs(UterusMassageResponseEnum uterusMassageResponse, int uterusTone, int uterusActualTone)
        {
            UterusMassageResponse = uterusMassageResponse;
            UterusTone = uterusTone;
            UterusActualTone = uterusActualTone;
        }
    }
}
