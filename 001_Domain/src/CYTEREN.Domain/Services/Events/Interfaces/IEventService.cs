/*
 * Registers and unregisters event receivers, queues events and runs data clean-up asynchronously.
 */
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Events.Interfaces;

public interface IEventService
{
	void Register(IEventReceiver eventReceiver);
	void Unregister(IEventReceiver eventReceiver);
	void Enqueue(EventBase eventBase);
	Task CleanUpData(bool userChanged);
}
