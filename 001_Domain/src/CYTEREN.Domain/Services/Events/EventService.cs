/*
 * Queues events and delivers each one to the registered receivers whose EventTypes list contains
 * its type, awaiting all of them together. Registering and unregistering go through the same queue
 * as events, and the handler applies those changes before dispatching. For the event types given
 * at construction the latest enqueued event is kept, and a newly registered receiver is sent the
 * cached events it subscribes to. CleanUpData runs every receiver's cleanup in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Events
{
    public class
        EventService : AsyncQueue<EventBase>, IEventService
    {
        #region Log

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion Log

        /// <summary>
        /// Only types listed at construction are keys; each holds the latest event of that type, or
        /// null until one arrives.
        /// </summary>
        private readonly Dictionary<EventType, EventBase?> _cachedEvents;
        private readonly HashSet<IEventReceiver> _eventReceiver = new();

        public EventService(List<EventType> cacheEventTypes)
        {
            _cachedEvents = new Dictionary<EventType, EventBase?>();
            cacheEventTypes.ForEach(cacheEventType => { _cachedEvents.Add(cacheEventType, null); }
            );

            // Queue processing starts only once the cache has been filled with its keys.
            BeginQueueing();
        }

        #region IEventService

        public void Register(IEventReceiver eventReceiver)
        {
            // Registration is queued rather than applied directly, so it takes effect when the
            // queue reaches it.
            Enqueue(new EventReceiverChangedEvent(eventReceiver, true));
        }

        public void Unregister(IEventReceiver eventReceiver)
        {
            Enqueue(new EventReceiverChangedEvent(eventReceiver, false));
        }

        #endregion IEventService

        void IEventService.Enqueue(EventBase eventBase)
        {
            if (eventBase is null)
            {
                return;
            }

            Enqueue(eventBase);
            // Caching happens after enqueueing; events of types not named at construction are not
            // cached.
            CacheEvent(eventBase);
        }

        public async Task CleanUpData(
            bool userChanged
        )
        {
            Logger.Debug($"{userChanged}");

            List<Task> cleanUpDataTasks = new();
            lock (_eventReceiver)
            {
                foreach (IEventReceiver eventReceiver in _eventReceiver)
                {
                    // Each cleanup runs on the thread pool; the tasks are collected under the lock
                    // and awaited outside it.
                    cleanUpDataTasks.Add(Task.Run(() => { eventReceiver.CleanUpData(userChanged); }
                    ));
                }
            }

            await Task.WhenAll(cleanUpDataTasks);
        }

        protected override async Task HandleQueuedObjectAsync(EventBase queuedObject)
        {
            if (queuedObject is EventReceiverChangedEvent eventReceiverChangedEvent)
            {
                // The change event is then also dispatched, like any other event, to receivers
                // subscribed to its type.
                UpdateEventReceiver(eventReceiverChangedEvent);
            }

            try
            {
                await SendEvent(queuedObject, queuedObject.EventType);
            }
            catch (Exception e)
            {
                // A failing receiver task surfaces here through Task.WhenAll and is logged instead
                // of leaving the handler.
                Logger.Error(e);
            }
        }

        private void UpdateEventReceiver(EventReceiverChangedEvent eventReceiverChangedEvent)
        {
            bool registerReceiver = eventReceiverChangedEvent.RegisterReceiver;
            IEventReceiver eventReceiver = eventReceiverChangedEvent.EventReceiver;

            if (registerReceiver)
            {
                lock (_eventReceiver)
                {
                    _eventReceiver.Add(eventReceiver);
                }

                // A new receiver immediately gets the latest cached events of its types;
                // unregistering sends nothing.
                SendCachedEvents(eventReceiver);
            }
            else
            {
                lock (_eventReceiver)
                {
                    _eventReceiver.Remove(eventReceiver);
                }
            }
        }

        private async Task SendEvent(EventBase eventBase, EventType eventType)
        {
            List<Task> receiverTasks = new();
            lock (_eventReceiver)
            {
                foreach (IEventReceiver eventReceiver in _eventReceiver)
                {
                    if (eventReceiver.EventTypes.Contains(eventType))
                    {
                        // Receiver tasks are started inside the lock but awaited only after it is
                        // released.
                        receiverTasks.Add(eventReceiver.OnEventReceived(eventBase));
                    }
                }
            }

            await Task.WhenAll(receiverTasks);
        }

        private void CacheEvent(EventBase? eventBase)
        {
            if (_cachedEvents.ContainsKey(eventBase.EventType))
            {
                _cachedEvents[eventBase.EventType] = eventBase;
            }
        }

        private void SendCachedEvents(IEventReceiver eventReceiver)
        {
            foreach ((EventType key, EventBase? value) in _cachedEvents.Where(cachedEvent =>
                         cachedEvent.Value is not null
                     ))
            {
                if (eventReceiver.EventTypes.Contains(key))
                {
                    eventReceiver.OnEventReceived(value);
                }
            }
        }
    }
}
