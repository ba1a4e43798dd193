/*
 * Playback states for a sound player. Stop comes first, so a default PlayerStatus value is Stop.
 */
namespace SimulatorService.Sound
{
    public enum PlayerStatus
    {
        Stop,
        Play,
        Pause,
    }
}
