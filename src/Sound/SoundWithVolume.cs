/*
 * Pairs a sound name with its volume read from simulator parameters; the caller chooses which two
 * parameters supply them, so one type serves any sound slot.
 */
using SimulatorApi;

namespace SimulatorService.Sound
{
    public class SoundWithVolume
    {
        public string Name { get; private set; }
        public int Volume { get; private set; }

        internal static SoundWithVolume FromParameters(ISimulatorParameters parameters, ParameterName sound, ParameterName volume)
        {
            return new SoundWithVolume()
            {
                Name = parameters.ReadString(sound),
                Volume = parameters.ReadInt(volume)
            };
        }
    }
}
