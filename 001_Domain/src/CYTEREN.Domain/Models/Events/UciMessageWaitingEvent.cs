/*
 * List event reporting the message waiting indication, the count of new messages and the mailbox
 * id and name.
 */
namespace CYTEREN.Domain.Models.Events;

public class UciMessageWaitingEvent : EventBase
{
    public string MessageWaitingIndication { get; set; }
    public int NewMessagesCount { get; set; }
    public string VoiceMailboxId { get; set; }
    public string VoiceMailboxName { get; set; }

    public override EventType EventType => EventType.UciMessageWaitingEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ListEvents;

    internal UciMessageWaitingEvent() : base()
    {
    }
}
