/*
 * A handler for the event types it lists, with data clean-up.
 */
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Events.Interfaces;

public interface IEventReceiver
{
	List<EventType> EventTypes { get; }

	Task OnEventReceived(EventBase eventBase);
	void CleanUpData(bool userChanged);
}
