/*
 * Event data that carries one PulseEnum state for each of twelve pulse sites. The values come
 * either directly as enums or as strings, which are converted one site at a time by
 * PulseEnumFromString. That method arrives through the static import of the scenario library's
 * Enumerations. getPulse reads back a single site keyed by AllResponsesEnum. It uses the same keys
 * as CirculationHelpers, so a caller can pair a site's state with its API parameter name.
 */
#region

using System;
using static Zalrevel.ScenarioFileLib.Enumerations;

#endregion

namespace SimulatorService.EventArgTypes
{
    public class PulseEventArgs : EventArgs
    {
        /// <summary>
        /// These fields are assigned only in the constructors and are exposed through get-only
        /// properties, so an instance does not change after it is built.
        /// </summary>
        private PulseEnum pulseCentral;
        private PulseEnum pulseNeck;
        private PulseEnum pulseFemoral;
        private PulseEnum pulseLeftLeg;
        private PulseEnum pulseRightLeg;
        private PulseEnum pulseLeftFoot;
        private PulseEnum pulseRightFoot;
        private PulseEnum pulseLeftArm;
        private PulseEnum pulseRightArm;
        private PulseEnum pulseLeftHand;
        private PulseEnum pulseRightHand;
        private PulseEnum pulseUmbilical;

        public PulseEnum PulseCentral => pulseCentral;
        public PulseEnum PulseNeck => pulseNeck;
        public PulseEnum PulseFemoral => pulseFemoral;
        public PulseEnum PulseLeftLeg => pulseLeftLeg;
        public PulseEnum PulseRightLeg => pulseRightLeg;
        public PulseEnum PulseLeftFoot => pulseLeftFoot;
        public PulseEnum PulseRightFoot => pulseRightFoot;
        public PulseEnum PulseLeftArm => pulseLeftArm;
        public PulseEnum PulseRightArm => pulseRightArm;
        public PulseEnum PulseLeftHand => pulseLeftHand;
        public PulseEnum PulseRightHand => pulseRightHand;
        public PulseEnum PulseUmbilical => pulseUmbilical;

        /// <summary>
        /// The argument order is central, neck and femoral, then legs, feet, arms and hands (left
        /// before right in each pair), then umbilical. All twelve arguments are the same type, so
        /// two swapped arguments still compile and would quietly land on the wrong sites.
        /// </summary>
        public PulseEventArgs(PulseEnum central, PulseEnum neck, PulseEnum femoral, PulseEnum leftLeg, PulseEnum rightLeg, PulseEnum leftFoot, PulseEnum rightFoot, PulseEnum leftArm, PulseEnum rightArm, PulseEnum leftHand, PulseEnum rightHand, PulseEnum umbilical)
        {
            this.pulseCentral = central;
            this.pulseNeck = neck;
            this.pulseFemoral = femoral;
            this.pulseLeftLeg = leftLeg;
            this.pulseRightLeg = rightLeg;
            this.pulseLeftFoot = leftFoot;
            this.pulseRightFoot = rightFoot;
            this.pulseLeftArm = leftArm;
            this.pulseRightArm = rightArm;
            this.pulseLeftHand = leftHand;
            this.pulseRightHand = rightHand;
            this.pulseUmbilical = umbilical;
        }

        /// <summary>
        /// Takes the same argument order as the enum constructor. Each string is converted
        /// independently, so whatever PulseEnumFromString does with unrecognised or null text
        /// happens separately for each site.
        /// </summary>
        public PulseEventArgs(string pulseCentral, string pulseNeck, string pulseFemoral, string pulseLeftLeg, string pulseRightLeg, string pulseLeftFoot, string pulseRightFoot, string pulseLeftArm, string pulseRightArm, string pulseLeftHand, string pulseRightHand, string pulseUmbilical)
        {
            this.pulseCentral = PulseEnumFromString(pulseCentral);
            this.pulseNeck = PulseEnumFromString(pulseNeck);
            this.pulseFemoral = PulseEnumFromString(pulseFemoral);
            this.pulseLeftLeg = PulseEnumFromString(pulseLeftLeg);
            this.pulseRightLeg = PulseEnumFromString(pulseRightLeg);
            this.pulseLeftFoot = PulseEnumFromString(pulseLeftFoot);
            this.pulseRightFoot = PulseEnumFromString(pulseRightFoot);
            this.pulseLeftArm = PulseEnumFromString(pulseLeftArm);
            this.pulseRightArm = PulseEnumFromString(pulseRightArm);
            this.pulseLeftHand = PulseEnumFromString(pulseLeftHand);
            this.pulseRightHand = PulseEnumFromString(pulseRightHand);
            this.pulseUmbilical = PulseEnumFromString(pulseUmbilical);
        }

        /// <summary>
        /// Builds an instance with all twelve sites set to PulseEnum.Normal.
        /// </summary>
        public static PulseEventArgs CreateDefaultPulseEventArgs()
        {
            return new PulseEventArgs(PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal);
        }

        /// <summary>
        /// Returns the stored state for one site. For example, PulseNeck returns the value given as
        /// the second constructor argument.
        /// </summary>
        public PulseEnum getPulse(AllResponsesEnum pulseId)
        {
            switch (pulseId)
            {
                case AllResponsesEnum.PulseCentral:
                    return PulseCentral;

                case AllResponsesEnum.PulseRightLeg:
                    return PulseRightLeg;

                case AllResponsesEnum.PulseRightFoot:
                    return PulseRightFoot;

                case AllResponsesEnum.PulseLeftLeg:
                    return PulseLeftLeg;

                case AllResponsesEnum.PulseLeftFoot:
                    return PulseLeftFoot;

                case AllResponsesEnum.PulseRightArm:
                    return PulseRightArm;

                case AllResponsesEnum.PulseRightHand:
                    return PulseRightHand;

                case AllResponsesEnum.PulseLeftArm:
                    return PulseLeftArm;

                case AllResponsesEnum.PulseLeftHand:
                    return PulseLeftHand;

                case AllResponsesEnum.PulseNeck:
                    return PulseNeck;

                case AllResponsesEnum.PulseFemoral:
                    return PulseFemoral;

                case AllResponsesEnum.PulseUmbilical:
                    return PulseUmbilical;

                // Any key outside the twelve pulse members throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
