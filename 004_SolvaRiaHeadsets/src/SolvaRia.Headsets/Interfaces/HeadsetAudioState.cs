/*
 * The call state a headset is put in: idle, ringing or connected.
 */
namespace SolvaRia.Headsets.Interfaces
{
    public enum HeadsetAudioState
    {
        Idle,
        Ringing,
        Connected
    }
}
