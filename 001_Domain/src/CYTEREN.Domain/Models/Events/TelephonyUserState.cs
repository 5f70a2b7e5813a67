namespace CYTEREN.Domain.Models.Events
{
    /// <summary>
    /// A user's telephony state as the PBX reports it; QueuePause is a busy state of a queue agent.
    /// </summary>
    public enum TelephonyUserState
    {
        Unavailable,
        Available,
        Ringing,
        Active,
        QueuePause
    }
}
