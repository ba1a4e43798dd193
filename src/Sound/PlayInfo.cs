/*
 * Immutable pair of a vocal file name and a flag telling whether its playback may be paused.
 */
namespace SimulatorService.Sound
{
    public class PlayInfo
    {
        public string VocalFile { get; }
        public bool AllowPause { get; }

        public PlayInfo(string vocalFile, bool allowPause)
        {
            VocalFile = vocalFile;
            AllowPause = allowPause;
        }
    }
}
