/*
 * Carries one fixed snapshot of bleeding state to event handlers: an enable flag, a value and a
 * venous-or-arterial kind for a lower and an upper port, overall flow, a bleeding flag, and uterus
 * bleeding rate with blood-loss and tank volumes. The constructor sets every field once and the
 * properties only read them back. Two static helpers convert between the text bleeding type and
 * the boolean venous flag each port stores.
 */
using System;

namespace SimulatorService.EventArgTypes
{
    public class BleedingEventArgs : System.EventArgs
    {
        /// <summary>
        /// These two strings are the text form of a port's bleeding kind; the helpers below
        /// translate between them and the per-port IsVenous flags.
        /// </summary>
        public const string BLEEDING_TYPE_VENOUS = "Venous";
        public const string BLEEDING_TYPE_ARTERIAL = "Arterial";

        private bool lowerPortEnabled;
        private bool upperPortEnabled;
        private int lowerPortValue;
        private int upperPortValue;
        private bool lowerPortIsVenous;
        private bool upperPortIsVenous;
        private int bloodFlow;
        private bool hasBleeding;

        private int uterusBleedingMlPerMin;
        private int bloodLossMl;
        private int bloodTankLossMl;
        private int filledBloodInTankMl;

        public bool LowerPortEnabled { get { return lowerPortEnabled; } }
        public bool UpperPortEnabled { get { return upperPortEnabled; } }
        public int LowerPortValue { get { return lowerPortValue; } }
        public int UpperPortValue { get { return upperPortValue; } }
        public bool LowerPortIsVenous { get { return lowerPortIsVenous; } }
        public bool UpperPortIsVenous { get { return upperPortIsVenous; } }
        public int BloodFlow { get { return bloodFlow; } }
        public bool HasBleeding { get { return hasBleeding; } }

        public int UterusBleedingMlPerMin { get { return uterusBleedingMlPerMin; } }
        public int BloodLossMl { get { return bloodLossMl; } }
        public int BloodTankLossMl { get { return bloodTankLossMl; } }
        public int FilledBloodInTankMl { get { return filledBloodInTankMl; } }

        public BleedingEventArgs(
            bool lowerPortEnabled,
            bool upperPortEnabled,
            int lowerPortValue,
            int upperPortValue,
            bool lowerPortIsVenous,
            bool upperPortIsVenous,
            int bloodFlow,
            bool hasBleeding,
            int uterusBleedingMlPerMin,
            int bloodLossMl,
            int bloodTankLossMl,
            int filledBloodInTankMl)
        {
            this.lowerPortEnabled = lowerPortEnabled;
            this.upperPortEnabled = upperPortEnabled;
            this.lowerPortValue = lowerPortValue;
            this.upperPortValue = upperPortValue;
            this.upperPortIsVenous = upperPortIsVenous;
            this.lowerPortIsVenous = lowerPortIsVenous;
            this.bloodFlow = bloodFlow; // ml/min
            this.hasBleeding = hasBleeding;

            this.uterusBleedingMlPerMin = uterusBleedingMlPerMin; // ml/min
            this.bloodLossMl = bloodLossMl; // ml
            this.bloodTankLossMl = bloodTankLossMl; // ml
            this.filledBloodInTankMl = filledBloodInTankMl; // ml
        }

        /// <summary>
        /// The comparison ignores case under the invariant culture, so "venous" or "VENOUS" give
        /// true, while "Arterial", null or any other text give false.
        /// </summary>
        public static bool BleedingTypeStringToIsVenous(string bleedingType)
        {
            return String.Equals(bleedingType, BLEEDING_TYPE_VENOUS, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This is the inverse of the method above and always returns the canonical casing, so
        /// "venous" goes to true and back to "Venous".
        /// </summary>
        public static string IsVenousToBleedingType(bool isVenous)
        {
            return isVenous ? BLEEDING_TYPE_VENOUS : BLEEDING_TYPE_ARTERIAL;
        }
    }
}
