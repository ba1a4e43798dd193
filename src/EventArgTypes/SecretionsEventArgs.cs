/*
 * Immutable event data that says which secretion outputs are enabled, together with the urine flow
 * type, whether fluids are present, and a sweat amount. All nine values are written once by the
 * constructor into readonly fields and are read through get-only properties.
 */
#region

using System;

#endregion

namespace SimulatorService.EventArgTypes
{
    public class SecretionsEventArgs : EventArgs
    {
        private readonly bool secretionEyesEnabled;
        private readonly bool secretionSweatEnabled;
        private readonly bool secretionEarsEnabled;
        private readonly bool secretionNoseEnabled;
        private readonly bool secretionMouthEnabled;
        private readonly bool secretionFrothEnabled;
        /// <summary>
        /// Urine flow is stored as raw text; nothing here parses or checks it, and it may be null.
        /// </summary>
        private readonly string urineFlowType;
        private readonly bool hasFluids;
        /// <summary>
        /// The sweat amount is a plain int with no range check. It is stored independently of
        /// secretionSweatEnabled, so the two values can disagree.
        /// </summary>
        private readonly int sweatAmount;

        public bool SecretionEyesEnabled => secretionEyesEnabled;
        public bool SecretionSweatEnabled => secretionSweatEnabled;
        public bool SecretionEarsEnabled => secretionEarsEnabled;
        public bool SecretionNoseEnabled => secretionNoseEnabled;
        public bool SecretionMouthEnabled => secretionMouthEnabled;
        public bool SecretionFrothEnabled => secretionFrothEnabled;
        public string UrineFlowType => urineFlowType;
        public bool HasFluids => hasFluids;
        public int SweatAmount => sweatAmount;

        /// <summary>
        /// The parameters follow field order. The first six are all bools, so their positions alone
        /// decide which outlet each value switches.
        /// </summary>
        public SecretionsEventArgs(bool secretionEyesEnabled, bool secretionSweatEnabled, bool secretionEarsEnabled, bool secretionNoseEnabled, bool secretionMouthEnabled, bool secretionFrothEnabled, string urineFlowType, bool hasFluids, int sweatAmount)
        {
            this.secretionEyesEnabled = secretionEyesEnabled;
            this.secretionSweatEnabled = secretionSweatEnabled;
            this.secretionEarsEnabled = secretionEarsEnabled;
            this.secretionNoseEnabled = secretionNoseEnabled;
            this.secretionMouthEnabled = secretionMouthEnabled;
            this.secretionFrothEnabled = secretionFrothEnabled;
            this.urineFlowType = urineFlowType;
            this.hasFluids = hasFluids;
            this.sweatAmount = sweatAmount;
        }
    }
}
