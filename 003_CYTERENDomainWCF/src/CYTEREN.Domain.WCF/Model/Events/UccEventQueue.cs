/*
 * Delivers events in order to the clients that registered a callback channel, using a single
 * background task that drains the queue. Enqueue adds an event under a lock and starts a
 * ProcessEvents task only when the queue has just become non-empty and no task is running. For
 * each event, that task takes a snapshot of the registered callbacks whose filter matches the
 * event's filter bits and calls OnUccEvent on each one, then removes any callback whose call
 * threw. Unregistering does not remove a channel directly: it marks the channel, and the
 * processing loop purges marked channels around each delivery. UnInitialize stops further events
 * and waits for the task to finish.
 */
using System.Collections.Concurrent;
using CoreWCF;
using NLog;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Model.Events;

public class UccEventQueue
{
    #region Member

    /// <summary>
    /// Pending events. This queue and _processEventTask are read and changed only while holding
    /// _eventQueueLock.
    /// </summary>
    private readonly Queue<UccEventBase> _eventQueue = new Queue<UccEventBase>();

    private readonly object _eventQueueLock = new object();

    /// <summary>
    /// Serialises changes to the removal list with enumeration of and removal from _wcfCallbacks.
    /// </summary>
    private readonly object _wcfCallbacksLock = new object();

    /// <summary>
    /// Maps each client callback channel to the filter bitmask it passed to RegisterCallback.
    /// </summary>
    private readonly ConcurrentDictionary<IEventCallback, int> _wcfCallbacks = new ConcurrentDictionary<IEventCallback, int>();

    /// <summary>
    /// Channels marked by UnRegisterCallback, waiting for RemoveFaultedOrClosedCallbacks to drop
    /// them from _wcfCallbacks.
    /// </summary>
    private readonly List<IEventCallback> _faultedOrClosedCallbacks = new List<IEventCallback>();

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Once set, Enqueue drops every event except the termination marker. Nothing shown here resets
    /// it.
    /// </summary>
    private bool IsTerminating { get; set; }

    /// <summary>
    /// Non-null while a ProcessEvents task is scheduled or running.
    /// </summary>
    private Task? _processEventTask;

    #endregion

    internal UccEventQueue()
    {
    }

    internal void UnInitialize()
    {
        Task? processEventTask = null;
        // Set before taking the lock, so that events enqueued from now on are dropped.
        IsTerminating = true;

        lock (_eventQueueLock)
        {
            if (_processEventTask == null)
            {
                return;
            }

            // Monitor locks are reentrant, so Enqueue can take _eventQueueLock again on this
            // thread. Because a task is still recorded, Enqueue starts no new one.
            Enqueue(new UccEventQueueTerminationEvent());
            processEventTask = _processEventTask;
            _processEventTask = null;
        }
        
        // The wait happens outside the lock, because ProcessEvents needs _eventQueueLock to
        // dequeue and exit.
        processEventTask?.Wait();
    }

    /// <summary>
    /// A zero filter matches everything; otherwise the event and filter must share at least one
    /// bit. For example, filter 24 (UccCallEvents 8 | UccListEvents 16) matches a list event (16
    /// &amp; 24 = 16) but not a fax event (64 &amp; 24 = 0).
    /// </summary>
    private static bool MatchEventTypeFilter(UccEventTypeFilter curEvent, int filter)
    {
        if (filter == 0)
        {
            return true;
        }

        if ((curEvent & (UccEventTypeFilter)filter) == 0)
        {
            return false;
        }

        return true;
    }

    public void RegisterCallback(int filter)
    {
        try
        {
            _logger.Trace("");
            IEventCallback? operationContext = OperationContext.Current.GetCallbackChannel<IEventCallback>();
            if (operationContext == null)
            {
                return;
            }

            _logger.Info("Add to callback list. Filter: {0}", filter);
            // TryAdd does not overwrite, so when the same channel registers again it keeps its
            // first filter.
            if (_wcfCallbacks.TryAdd(operationContext, filter) == false)
            {
                _logger.Trace("is duplicate");
            }
        }
        catch (Exception ex)
        {
            // Every exception is logged and swallowed, so the one-way caller never sees a failure.
            _logger.Error(ex);
        }
    }

    public void UnRegisterCallback()
    {
        try
        {
            _logger.Trace("");
            IEventCallback? operationContext = OperationContext.Current.GetCallbackChannel<IEventCallback>();
            if (operationContext == null)
            {
                return;
            }

            UnRegisterCallback(operationContext);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Returns whether the calling channel is registered. If it is, a keep-alive event is queued;
    /// if delivering that event throws, the channel is dropped as broken, so a later check returns
    /// false.
    /// </summary>
    public bool IsCallbackRegistered()
    {
        bool isCallbackRegistered = false;
        try
        {
            IEventCallback? operationContext = OperationContext.Current.GetCallbackChannel<IEventCallback>();
            if (operationContext != null)
            {
                isCallbackRegistered = _wcfCallbacks.ContainsKey(operationContext);

                // Send a keep-alive message to make sure the registered client is really up and running
                if (isCallbackRegistered)
                {
                    Enqueue(new UccKeepAliveEvent());
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return isCallbackRegistered;
    }

    /// <summary>
    /// Only marks the channel for removal. Null, unknown or already-marked channels are ignored.
    /// </summary>
    private void UnRegisterCallback(IEventCallback? callback)
    {
        if (callback == null)
        {
            return;
        }

        try
        {
            if (_wcfCallbacks.ContainsKey(callback) == false)
            {
                _logger.Trace("Not in registered list anymore, ignore");
                return;
            }

            lock (_wcfCallbacksLock)
            {
                // Already prepared for automatic deletion (removing queue is running) -> nothing to do
                if (_faultedOrClosedCallbacks.Contains(callback))
                {
                    _logger.Trace("Already in 'removal' list");
                    return;
                }

                _logger.Trace("Add to 'removal' list");
                _faultedOrClosedCallbacks.Add(callback);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    public void Enqueue(UccEventBase uccEvent)
    {
        if (IsTerminating && uccEvent.EventType != UccEventType.UccEventQueueTerminationEvent)
        {
            return;
        }

        lock (_eventQueueLock)
        {
            _eventQueue.Enqueue(uccEvent);
            if (_eventQueue.Count > 1)
            {
                // The event queue is already processing the event, so nothing to do
                return;
            }

            // A running task clears this field under the same lock once it finds the queue empty.
            // While the field is still set, that task will pick up the new event.
            if (_processEventTask != null)
            {
                return;
            }

            // Runs ProcessEvents on the thread pool.
            _processEventTask = Task.Factory.StartNew(ProcessEvents);
        }
    }

    /// <summary>
    /// Returns null when the queue is empty.
    /// </summary>
    private UccEventBase? Dequeue()
    {
        UccEventBase? uccEvent = null;
        lock (_eventQueueLock)
        {
            if (_eventQueue.Count > 0)
            {
                uccEvent = _eventQueue.Dequeue();
            }
        }

        return uccEvent;
    }

    /// <summary>
    /// Loops until it dequeues null or the termination marker. At that point it re-checks the queue
    /// under the lock: if events remain it continues, otherwise it clears _processEventTask and
    /// exits, so the next Enqueue starts a new task.
    /// </summary>
    private void ProcessEvents()
    {
        while (true)
        {
            UccEventBase? uccEvent = Dequeue();
            if (uccEvent != null && (uccEvent.EventType != UccEventType.UccEventQueueTerminationEvent))
            {
                // Purging before the snapshot means channels unregistered since the last event do
                // not receive this one.
                RemoveFaultedOrClosedCallbacks();

                if (_wcfCallbacks.Count > 0)
                {
                    List<KeyValuePair<IEventCallback, int>> activeCallbacks = new List<KeyValuePair<IEventCallback, int>>();
                    // The snapshot is taken under the lock, so the remote calls below run without
                    // holding it.
                    GetActiveCallbacksForEvent(uccEvent, activeCallbacks);

                    List<IEventCallback>? brokenCallbacks = InvokeCallbacks(activeCallbacks, uccEvent);
                    RemoveBrokenCallbacks(brokenCallbacks);

                    // Drops unregistrations that arrived while the callbacks were being called.
                    RemoveFaultedOrClosedCallbacks();
                }
            }
            else
            {
                lock (_eventQueueLock)
                {
                    // More events in queue, start all over
                    if (_eventQueue.Count > 0)
                    {
                        continue;
                    }

                    _processEventTask = null;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Removes every marked channel from the map and empties the removal list, all under
    /// _wcfCallbacksLock.
    /// </summary>
    private void RemoveFaultedOrClosedCallbacks()
    {
        lock (_wcfCallbacksLock)
        {
            if (_faultedOrClosedCallbacks.Count == 0)
            {
                return;
            }

            _logger.Warn("Remove all closed or faulted UCC API callbacks");
            foreach (IEventCallback? callback in _faultedOrClosedCallbacks)
            {
                if (_wcfCallbacks.ContainsKey(callback))
                {
                    _wcfCallbacks.TryRemove(callback, out _);
                }
            }

            _faultedOrClosedCallbacks.Clear();
        }
    }

    private void GetActiveCallbacksForEvent(UccEventBase uccEvent, List<KeyValuePair<IEventCallback, int>> activeCallbacks)
    {
        lock (_wcfCallbacksLock)
        {
            foreach (KeyValuePair<IEventCallback, int> pair in _wcfCallbacks)
            {
                int filter = pair.Value;
                // Is client interested in (filtered) event at all?
                if (MatchEventTypeFilter(uccEvent.EventFilter, filter))
                {
                    activeCallbacks.Add(pair);
                }
            }
        }
    }

    /// <summary>
    /// A throwing callback is logged and collected, and the remaining callbacks still get the
    /// event. Returns null when none failed.
    /// </summary>
    private List<IEventCallback>? InvokeCallbacks(List<KeyValuePair<IEventCallback, int>> activeCallbacks, UccEventBase uccEvent)
    {
        List<IEventCallback>? brokenCallbacks = null;

        try
        {
            foreach (KeyValuePair<IEventCallback, int> pair in activeCallbacks)
            {
                try
                {
                    pair.Key.OnUccEvent(uccEvent);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Sending UCC event to API client failed");
                    brokenCallbacks ??= new List<IEventCallback>();

                    brokenCallbacks.Add(pair.Key);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Enumerating through callbacks");
        }

        return brokenCallbacks;
    }

    /// <summary>
    /// Removes failed channels at once; they do not go through the removal list.
    /// </summary>
    private void RemoveBrokenCallbacks(List<IEventCallback>? brokenCallbacks)
    {
        if (brokenCallbacks == null)
        {
            return;
        }

        _logger.Warn("Remove all broken UCC API callbacks");
        lock (_wcfCallbacksLock)
        {
            foreach (IEventCallback callback in brokenCallbacks)
            {
                _wcfCallbacks.TryRemove(callback, out _);
            }
        }
    }
}
