namespace CYTEREN.Domain.Models.Events
{
    /// <summary>
    /// A chat presence; of two presences of equal priority the greater value is the better one.
    /// </summary>
    public enum XmppPresenceState
    {
        Unavailable,
        DoNotDisturb,
        ExtendedAway,
        Away,
        Available,
        FreeForChat,
        Chat = FreeForChat,
        Dnd = DoNotDisturb,
        Online = Available
    }
}
