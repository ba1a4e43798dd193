// Stand-in for the maker's Zalrevel.ManikinCapabilitiesLib library: the enumerations of manikins and
// of their capabilities.
namespace Zalrevel.ManikinCapabilitiesLib.Enumerations
{
    public enum ManikinNameEnum
    {
        SimMan3G,
        SimMan3GPlus,
        SimManW,
        Michelle_DO_NOT_USE,
        Victoria,
        ManikinNumber28,
        ManikinNumber29,
    }

    public enum ConvulsionTypeEnum
    {
        None,
        Tonic,
        Clonic,
    }

    public enum MuscleToneTypeEnum
    {
        Normal,
        Rigid,
        Limp,
    }

    public enum EyeBlinkRateEnum
    {
        Off,
        Normal,
        Fast,
        Severe,
    }
}
