/*
 * Turns registrations with the event service into an observable stream of one event type. Each
 * subscription creates its own receiver and registers it, and unregisters it when the subscription
 * is disposed. So no receiver stays registered once every subscription is gone.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// The events of one type that the event service hands out, as a stream: a receiver is registered while someone listens.
/// </summary>
internal static class EventReceiverObservable
{
    public static IObservable<TEvent> Of<TEvent>(EventType eventType, IEventService? eventService = null) where TEvent : EventBase =>
        Observable.Create<TEvent>(observer =>
        {
            var service = eventService.EnsureService();
            // Every event delivered for eventType is cast to TEvent, so events of that type must
            // be TEvent instances or the cast throws.
            var receiver = new Receiver(eventType, eventBase => observer.OnNext((TEvent)eventBase));
            service.Register(receiver);
            // Disposal removes exactly this receiver and leaves other subscribers' receivers
            // registered.
            return Disposable.Create(() => service.Unregister(receiver));
        });

    private sealed class Receiver : IEventReceiver
    {
        private readonly Action<EventBase> _onEvent;

        public Receiver(EventType eventType, Action<EventBase> onEvent)
        {
            EventTypes = new List<EventType> { eventType };
            _onEvent = onEvent;
        }

        public List<EventType> EventTypes { get; }

        public Task OnEventReceived(EventBase eventBase)
        {
            _onEvent(eventBase);
            return Task.CompletedTask;
        }

        public void CleanUpData(bool userChanged)
        {
        }
    }
}
