/*
 * Lists auscultation points: four heart valve sites, the whole bowel, anterior and posterior lung
 * lobes, and coarser whole-heart, lung-side and bowel-quadrant areas. The members are not grouped
 * by region, because the lower anterior lobes come after the posterior ones.
 */
namespace SimulatorService.Sound
{
    public enum AuscultationLocation
    {
        AorticHeart,
        PulmonaryHeart,
        TricuspidHeart,
        MitralHeart,
        BowelWhole,
        RightUpperLobeAnteriorLungs,
        RightMiddleLobeAnteriorLungs,
        LeftUpperLobeAnteriorLungs,
        RightUpperLobePosteriorLungs,
        RightLowerLobePosteriorLungs,
        LeftUpperLobePosteriorLungs,
        LeftLowerLobePosteriorLungs,
        RightLowerLobeAnteriorLungs,
        LeftLowerLobeAnteriorLungs,
        /// <summary>
        /// From WholeHeart onward, each member covers a larger area than the valve and lobe points
        /// listed above it.
        /// </summary>
        WholeHeart,
        LeftAnteriorLung,
        LeftPosteriorLung,
        RightAnteriorLung,
        RightPosteriorLung,
        LeftUpperBowel,
        LeftLowerBowel,
        RightUpperBowel,
        RightLowerBowel,
    }
}
