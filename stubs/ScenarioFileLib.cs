// Stand-in for the maker's Zalrevel.ScenarioFileLib library: the enumerations of a scenario and the
// text that the simulator parameters hold for them.
using System;
using System.Linq;

namespace Zalrevel.ScenarioFileLib
{
    public static class Enumerations
    {
        /// <summary>
        /// The responses that the services ask the manikin capabilities about.
        /// </summary>
        public enum AllResponsesEnum
        {
            AngleOfTilt, BlinkingFrequenzy, ConvulsionsType, EyelidStatus, HeadLimp, HeadSeizure,
            LungCompliance, LungResistance, MuscleToneType, PneumothoraxLeft, PneumothoraxRight,
            PulseCentral, PulseFemoral, PulseLeftArm, PulseLeftFoot, PulseLeftHand, PulseLeftLeg,
            PulseNeck, PulseRightArm, PulseRightFoot, PulseRightHand, PulseRightLeg, PulseUmbilical,
            R_BOWEL_SOUNDS_OPEN_LLQ_SELECT, R_BOWEL_SOUNDS_OPEN_LUQ_SELECT, R_BOWEL_SOUNDS_OPEN_RLQ_SELECT,
            R_BOWEL_SOUNDS_OPEN_RUQ_SELECT, R_BOWEL_SOUNDS_OPEN_WHOLE_SELECT, R_BOWEL_SOUNDS_SELECT_PRESET,
            R_HEART_SOUNDS_OPEN_AORTIC_SELECT, R_HEART_SOUNDS_OPEN_MITRAL_SELECT,
            R_HEART_SOUNDS_OPEN_PULMONARY_SELECT, R_HEART_SOUNDS_OPEN_TRICUSPID_SELECT,
            R_HEART_SOUNDS_OPEN_WHOLE_SELECT, R_HEART_SOUNDS_SELECT_PRESET,
            R_LUNG_SOUNDS_OPEN_ANT_LOWER_SELECT_LEFT, R_LUNG_SOUNDS_OPEN_ANT_LOWER_SELECT_RIGHT,
            R_LUNG_SOUNDS_OPEN_ANT_MIDDLE_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_ANT_UPPER_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_ANT_UPPER_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_POST_LOWER_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_POST_LOWER_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_POST_UPPER_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_POST_UPPER_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_RIGHT, R_LUNG_SOUNDS_OPEN_WHOLE_SELECT_LEFT,
            R_LUNG_SOUNDS_OPEN_WHOLE_SELECT_RIGHT, R_LUNG_SOUNDS_SELECT_PRESET_LEFT,
            R_LUNG_SOUNDS_SELECT_PRESET_RIGHT, SeizureIntensityPercent, TongueEdema, TorsoMotionPercent,
            Trismus
        }

        public enum PulseEnum
        {
            Normal,
            None,
            Weak,
            Strong,
        }

        /// <summary>
        /// The two names of each status are one value.
        /// </summary>
        public enum EyelidStatusEnum
        {
            Open,
            Closed,
            OPENED = Open,
            CLOSED = Closed,
        }

        public enum EyeLightSensitivityEnum
        {
            Normal,
            Sluggish,
            Brisk,
            NoReaction,
        }

        public enum UterusMassageResponseEnum
        {
            None,
            Firm,
        }

        public static string PulseEnumToString(this PulseEnum pulse)
        {
            return pulse.ToString();
        }

        /// <summary>
        /// Ignores case; null, empty or unknown text gives Normal.
        /// </summary>
        public static PulseEnum PulseEnumFromString(string pulse)
        {
            return Enum.GetValues(typeof(PulseEnum)).Cast<PulseEnum>()
                .FirstOrDefault(value => string.Equals(PulseEnumToString(value), pulse, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the symbols that the light sensitivity parameter holds: "+++" brisk, "++" normal,
        /// "+" sluggish, "0" no reaction; other text gives Normal.
        /// </summary>
        public static EyeLightSensitivityEnum EyeLightSensitivityEnumFromString(string sensitivity)
        {
            switch (sensitivity)
            {
                case "+++": return EyeLightSensitivityEnum.Brisk;
                case "+": return EyeLightSensitivityEnum.Sluggish;
                case "0": return EyeLightSensitivityEnum.NoReaction;
                default: return EyeLightSensitivityEnum.Normal;
            }
        }

        public static string EyelidStatusEnumToString(EyelidStatusEnum status)
        {
            return status == EyelidStatusEnum.Closed ? "closed" : "opened";
        }

        /// <summary>
        /// Ignores case; unknown text gives Open.
        /// </summary>
        public static EyelidStatusEnum EyelidStatusEnumFromString(string status)
        {
            return Enum.GetValues(typeof(EyelidStatusEnum)).Cast<EyelidStatusEnum>()
                .FirstOrDefault(value => string.Equals(EyelidStatusEnumToString(value), status, StringComparison.OrdinalIgnoreCase));
        }
    }
}
