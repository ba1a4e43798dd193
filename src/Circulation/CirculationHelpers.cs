/*
 * Translates a pulse site from the scenario library's response enumeration into the simulator API
 * parameter with the same name, so one site can be addressed in both enumerations.
 */
#region

using System;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorApi;

#endregion

namespace SimulatorService.Circulation
{
    public static class CirculationHelpers
    {
        /// <summary>
        /// Maps each of the twelve pulse members of AllResponsesEnum one-to-one onto the
        /// ParameterName member of the same name. PulseEventArgs.getPulse switches over exactly the
        /// same twelve members, so any key accepted here is also accepted there.
        /// </summary>
        public static ParameterName GetPulseParamNameFromAllResponsesEnum(AllResponsesEnum pulseId)
        {
            switch (pulseId)
            {
                case AllResponsesEnum.PulseCentral:
                    return ParameterName.PulseCentral;

                case AllResponsesEnum.PulseRightLeg:
                    return ParameterName.PulseRightLeg;

                case AllResponsesEnum.PulseRightFoot:
                    return ParameterName.PulseRightFoot;

                case AllResponsesEnum.PulseLeftLeg:
                    return ParameterName.PulseLeftLeg;

                case AllResponsesEnum.PulseLeftFoot:
                    return ParameterName.PulseLeftFoot;

                case AllResponsesEnum.PulseRightArm:
                    return ParameterName.PulseRightArm;

                case AllResponsesEnum.PulseRightHand:
                    return ParameterName.PulseRightHand;

                case AllResponsesEnum.PulseLeftArm:
                    return ParameterName.PulseLeftArm;

                case AllResponsesEnum.PulseLeftHand:
                    return ParameterName.PulseLeftHand;

                case AllResponsesEnum.PulseNeck:
                    return ParameterName.PulseNeck;

                case AllResponsesEnum.PulseFemoral:
                    return ParameterName.PulseFemoral;

                case AllResponsesEnum.PulseUmbilical:
                    return ParameterName.PulseUmbilical;

                // Any value outside the twelve cases throws NotSupportedException rather than
                // falling back to a default parameter.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
