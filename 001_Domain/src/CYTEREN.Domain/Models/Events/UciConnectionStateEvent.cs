/*
 * Connection event reporting the UCI connection state, with an error message and code, the
 * connected flag and whether the logout was manual.
 */
namespace CYTEREN.Domain.Models.Events;

public class UciConnectionStateEvent : EventBase
{
    public UciConnectionState ConnectionState { get; set; }
    public string ErrorMessage { get; set; }
    public int ErrorCode { get; set; }
    public bool UciConnected { get; set; }
    public bool IsManualLogout { get; set; }

    public override EventType EventType => EventType.UciConnectionStateEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ConnectionEvents;

    internal UciConnectionStateEvent() : base()
    {
    }
}
