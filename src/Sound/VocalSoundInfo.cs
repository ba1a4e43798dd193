/*
 * Snapshot of vocal playback read from simulator parameters: the file name, the player status and
 * the repeat count. The status is stored as an integer and cast straight to PlayerStatus, so the
 * property holds whatever number was stored.
 */
using SimulatorApi;

namespace SimulatorService.Sound
{
    public class VocalSoundInfo
    {
        public string VocalFile { get; private set; }
        public PlayerStatus Status { get; private set; }
        public int Repeat { get; private set; }

        internal static VocalSoundInfo FromParameters(ISimulatorParameters parameters)
        {
            return new VocalSoundInfo()
            {
                VocalFile = parameters.ReadString(ParameterName.VocalPlay),
                Status = (PlayerStatus)parameters.ReadInt(ParameterName.VocalPlayerStatus),
                Repeat = parameters.ReadInt(ParameterName.VocalRepeat),
            };
        }
    }
}
