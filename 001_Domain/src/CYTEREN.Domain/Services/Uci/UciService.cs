/*
 * Base class for each UCI feature service: it listens for connection state events and, on login,
 * fetches the feature's request interface (TRequest) from the current UciProxy and subscribes
 * itself for the feature's events (TEvent). On logout it unsubscribes. Subclasses hook in through
 * OnConnect and OnDisconnect, which also publish the state on IsConnected. Their work goes on the
 * AsyncQueue base, whose queued async functions HandleQueuedObjectAsync invokes and awaits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using de.cyteren.integration.uci.v30.client;
using CYTEREN.Domain.Models.Events;
using System.Reactive.Subjects;
using NLog;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Models.Uci;
using System.Reactive.Linq;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Uci;

public abstract class UciService<TEvent, TRequest> : AsyncQueue<Func<Task>>, IEventReceiver
{
    /// <summary>
    /// Holds the proxy subscribed to, or null when there is none; it is compared on each login to
    /// skip resubscribing to the same proxy.
    /// </summary>
    private UciProxy _proxy = null!;

    /// <summary>
    /// ReplaySubject(1) gives each new subscriber the latest state immediately. Before the first
    /// login or logout it emits nothing.
    /// </summary>
    private readonly ISubject<bool> _isConnected;
    public IObservable<bool> IsConnected => _isConnected.AsObservable();

    protected readonly Logger Logger;

    protected readonly IUciConnectionService UciConnectionService;

    protected readonly IEventService EventService;

    /// <summary>
    /// Stays at its default until TrySubscribeRequest succeeds, so subclasses check it for null
    /// before issuing requests.
    /// </summary>
    protected TRequest Requests = default!;

    /// <summary>
    /// Together with EventTypes, this limits what the event service delivers to connection state
    /// events.
    /// </summary>
    public List<EventTypeFilter> EventTypeFilters { get; } = new () { EventTypeFilter.ConnectionEvents };
    public List<EventType> EventTypes { get; } = new () { EventType.UciConnectionStateEvent };

    protected UciService(
        IUciConnectionService uciConnectionService = null!,
        IEventService? eventService = null,
        string? agentName = null)
    {
        Logger = NLogConfigurator.GetLogger4CurrentClass(agentName, typeof(TRequest))!;

        _isConnected = new ReplaySubject<bool>(1);

        // Dependencies not passed in are resolved from the Splat locator. Registration for events
        // happens only if an event service was found.
        this.UciConnectionService = uciConnectionService ?? Splat.Locator.Current.GetService<IUciConnectionService>();
        this.EventService = eventService ?? Splat.Locator.Current.GetService<IEventService>();
        this.EventService?.Register(this);
    }

    #region IEventReceiver

    public Task OnEventReceived(EventBase eventBase)
    {
        // Every event type except UciConnectionStateEvent is ignored. Handling is synchronous, so
        // a completed task is returned.
        switch (eventBase.EventType)
        {
            case EventType.UciConnectionStateEvent:
                HandleUciConnection((UciConnectionStateEvent)eventBase);
                break;
        }

        return Task.CompletedTask;
    }

    #endregion

    #region AsyncQueue

    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
    {
        await queuedObject.Invoke();
    }

    #endregion

    protected virtual void OnConnect()
    {
        _isConnected.OnNext(true);
    }

    protected virtual void OnDisconnect()
    {
        _isConnected.OnNext(false);
    }

    public void CleanUpData(bool userChanged)
    {
    }

    /// <returns>false if the permission is not granted</returns>
    protected bool IsPermissionGranted(string permission)
    {
        // A missing connection service counts as not granted. A refusal is logged at Info level.
        var isPermissionGranted = this.UciConnectionService?.IsPermissionGranted(permission) ?? false;
        if (isPermissionGranted) return true;
        Logger.Info($"Permission {permission} is not granted.");

        return isPermissionGranted;
    }

    #region UciConnection

    private void HandleUciConnection(UciConnectionStateEvent uciConnectionStateEvent)
    {
        Logger.Trace($"{uciConnectionStateEvent.ConnectionState}");

        switch (uciConnectionStateEvent.ConnectionState)
        {
            // Subscribing comes before OnConnect so Requests is already set when subclass work
            // queued in OnConnect runs.
            case UciConnectionState.ConnectionStateLoggedIn:
                this.SubscribeUciFeatures();
                OnConnect();
                break;
            case UciConnectionState.ConnectionStateLoggedOut:
                this.UnsubscribeUciFeatures();
                OnDisconnect();
                break;
        }
    }

    #endregion

    #region Subscribe Features

    private void SubscribeUciFeatures()
    {
        Logger.Trace("");
        // Without a proxy, nothing is subscribed and OnConnect still runs.
        var proxy = this.UciConnectionService.UciProxy;
        if (proxy == null) return;

        // Requests is checked as well, so a login on the same proxy retries when fetching the
        // requests failed earlier.
        if (proxy.Equals(_proxy) && this.Requests != null)
        {
            Logger.Trace("Already connected to this UCI proxy.");

            return;
        }

        // Drops the event subscription on any previous proxy before switching to the new one.
        UnsubscribeUciFeatures();
        _proxy = proxy;

        TrySubscribeEvent();
        TrySubscribeRequest();
    }

    private void TrySubscribeEvent()
    {
        if (typeof(TEvent) == typeof(IUciPseudoEvents)) return;
        try
        {
            // Passes this instance as the listener, so the concrete service must implement TEvent.
            if (this._proxy.providesEvents(typeof(TEvent)))
                this._proxy.subscribeEventsAsync(this, typeof(TEvent));
        }
        catch (Exception e)
        {
            Logger.Error(e, $"Subscribe of uci {typeof(TEvent)} failed.");
        }
    }

    private void TrySubscribeRequest()
    {
        try
        {
            // A proxy that does not provide TRequest leaves Requests unchanged.
            if (this._proxy.providesRequests(typeof(TRequest)))
                this.Requests = (TRequest)this._proxy.getRequests(typeof(TRequest));
        }
        catch (Exception e)
        {
            Logger.Error(e, $"Get uci {typeof(TRequest)} failed.");
        }
    }

    #endregion

    #region Unsubscribe

    private void UnsubscribeUciFeatures()
    {
        if (this._proxy == null)
            return;

        try
        {
            // For pseudo-event services this returns before the reset below, so _proxy keeps its
            // value.
            if (typeof(TEvent) == typeof(IUciPseudoEvents))
                return;
            Logger.Trace("");
            this._proxy.unsubscibeEvents(this, typeof(TEvent));
            Logger.Trace($"Unsubscribe of {typeof(TEvent)} succeded.");
        }
        catch (Exception e)
        {
            Logger.Error(e, $"Unsubscribe of {typeof(TEvent)} failed.");
        }

        // Reset even when unsubscribing threw, so the next login subscribes again.
        _proxy = null;
    }

    #endregion
}
