/*
 * Carries one set of airway findings as a single immutable value: two string fields for the left
 * and right pneumo state, integer levels for laryngospasm, tongue edema and stoma, and boolean
 * flags for the other findings.
 */
using Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace SimulatorService
{
    public class AirwayIssueArgs
    {
        public readonly string pneumoLeft;
        public readonly string pneumoRight;
        public readonly int laryngospasm;
        public readonly bool pharyngeal;
        public readonly int tongueEdema;
        public readonly bool cervical;
        public readonly bool trismus;
        public readonly bool fbao;
        public readonly bool airflowBlocked;
        public readonly int stoma;

        /// <summary>
        /// The short parameter names laryng, pharyng and tongue map to laryngospasm, pharyngeal and
        /// tongueEdema; every other argument goes to the field of the same name, and no value is
        /// checked or converted.
        /// </summary>
        public AirwayIssueArgs(string pneumoLeft,
                                   string pneumoRight,
                                   int laryng,
                                   bool pharyng,
                                   int tongue,
                                   bool cervical,
                                   bool trismus,
                                   bool fbao,
                                   bool airflowBlocked,
                                   int stoma)
        {
            this.pneumoLeft = pneumoLeft;
            this.pneumoRight = pneumoRight;
            laryngospasm = laryng;
            pharyngeal = pharyng;
            tongueEdema = tongue;
            this.cervical = cervical;
            this.trismus = trismus;
            this.fbao = fbao;
            this.airflowBlocked = airflowBlocked;
            this.stoma = stoma;
        }
    }
}
