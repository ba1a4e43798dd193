/*
 * Names four auscultation regions: the heart, each lung and the bowel. Heart comes first, so it is
 * the default value.
 */
namespace SimulatorService.Sound
{
    public enum AuscultationArea
    {
        Heart,
        LeftLung,
        RightLung,
        Bowel,
    }
}
