/*
 * The own phone's audio state: Ringing starts the ringer, while Idle and Connected stop it.
 */
namespace CYTEREN.Domain.Models.Events
{
    public enum PhoneAudioState
    {
        Idle,
        Ringing,
        Connected
    }
}
