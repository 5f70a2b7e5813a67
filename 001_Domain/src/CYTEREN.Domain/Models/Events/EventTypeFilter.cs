namespace CYTEREN.Domain.Models.Events
{
    /// <summary>
    /// The group an event type belongs to.
    /// </summary>
    public enum EventTypeFilter
    {
        AudioEvents,
        CallEvents,
        ConnectionEvents,
        HardwareEvents,
        InternalEvents,
        ListEvents,
        OwnStateAndSettingsEvents
    }
}
