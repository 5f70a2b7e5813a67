/*
 * Turns UCI connection state events from the event service into a services connection status,
 * which it publishes on a replaying stream. A login event publishes RecvAuthenticated, and
 * UpdateHasGrpcPermission then moves that status to NotReconnecting, the only state
 * ServicesConnected counts as connected. Logout, failure and failed authentication publish a lost
 * state only when the current status reports Connected, and may also signal that the login form is
 * needed. Registration with the event service happens only in BeginConnection, which also sets the
 * connection id that every published status carries. Each UCI event is then forwarded on
 * UciConnectionStateChanged, after the status has been updated.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Connection.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Utils;
using NLog;

namespace CYTEREN.Domain.Services.Connection;

/// <summary>
/// The connection of the services to the server, as the UCI connection reports it: authenticated when the UCI login
/// succeeded, connected once the login permission is confirmed, disconnected when the connection ends.
/// </summary>
public class OneHubConnectionService : IOneHubConnectionService, IEventReceiver
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// A replay of one means that a late subscriber gets the latest status at once; before the
    /// first Publish it gets nothing.
    /// </summary>
    private readonly ISubject<OneHubServicesConnectionStatus> _servicesConnectionStatusChanged = new ReplaySubject<OneHubServicesConnectionStatus>(1);
    /// <summary>
    /// A plain subject: a subscriber gets only the signals raised after it subscribed.
    /// </summary>
    private readonly ISubject<ConnectionStateCode> _loginFormRequiredChanged = new Subject<ConnectionStateCode>();
    private readonly ISubject<UciConnectionStateEvent> _uciConnectionStateChanged = new Subject<UciConnectionStateEvent>();
    private IEventService? _eventService;
    /// <summary>
    /// The last published status; while it is null, ServicesConnected is false and
    /// UpdateHasGrpcPermission does nothing.
    /// </summary>
    private OneHubServicesConnectionStatus? _servicesConnectionStatus;
    /// <summary>
    /// Written into each status by Publish; it stays empty until BeginConnection sets it.
    /// </summary>
    private string _connectionId = string.Empty;
    /// <summary>
    /// Ensures the service registers with the event service once, however often BeginConnection is
    /// called.
    /// </summary>
    private bool _registered;

    /// <summary>
    /// The event service may be null here; it is then resolved on the first BeginConnection.
    /// </summary>
    public OneHubConnectionService(IEventService? eventService = null)
    {
        _eventService = eventService;
    }

    public IObservable<ConnectionStateCode> LoginFormRequiredChanged => _loginFormRequiredChanged.AsObservable();

    public IObservable<OneHubServicesConnectionStatus> ServicesConnectionStatusChanged => _servicesConnectionStatusChanged.AsObservable();

    /// <summary>
    /// The states of the UCI connection, after the services heard of them.
    /// </summary>
    internal IObservable<UciConnectionStateEvent> UciConnectionStateChanged => _uciConnectionStateChanged.AsObservable();

    public List<EventType> EventTypes { get; } = new() { EventType.UciConnectionStateEvent };

    /// <summary>
    /// A null status compares unequal, so nothing has connected yet gives false.
    /// </summary>
    public bool ServicesConnected() =>
        _servicesConnectionStatus?.ServicesConnectionState == OneHubServiceConnectionState.NotReconnecting;

    public void UpdateHasGrpcPermission(bool hasLoginPermission)
    {
        // Only the step from RecvAuthenticated to NotReconnecting is taken; a false flag, or a
        // true one in any other state, leaves the status as it is, so a repeated call publishes
        // once.
        if (hasLoginPermission && _servicesConnectionStatus?.ServicesConnectionState == OneHubServiceConnectionState.RecvAuthenticated)
        {
            Publish(OneHubServiceConnectionState.NotReconnecting);
        }
    }

    /// <summary>
    /// A login attempt starts: the states that follow belong to it.
    /// </summary>
    internal void BeginConnection(string connectionId)
    {
        if (!_registered)
        {
            // Falls back to the service that ValidateUtils resolves when none was injected.
            _eventService ??= ValidateUtils.EnsureService<IEventService>(null);
            _eventService.Register(this);
            _registered = true;
        }

        // States published from here on carry this id.
        _connectionId = connectionId;
    }

    public Task OnEventReceived(EventBase eventBase)
    {
        if (eventBase is not UciConnectionStateEvent uciConnectionStateEvent)
        {
            return Task.CompletedTask;
        }

        // Read before the switch, because Publish replaces the status.
        var wasConnected = _servicesConnectionStatus?.Connected == true;
        switch (uciConnectionStateEvent.ConnectionState)
        {
            // A login is published whatever the previous state was.
            case UciConnectionState.ConnectionStateLoggedIn:
                Publish(OneHubServiceConnectionState.RecvAuthenticated);
                break;

            // The when guards skip a loss reported while not connected: no status is published,
            // but the event is still forwarded below.
            case UciConnectionState.ConnectionStateLoggedOut when wasConnected:
                Publish(OneHubServiceConnectionState.DisconnectedOrReconnectFailed);
                // A manual logout does not ask for the login form; any other logout does.
                if (!uciConnectionStateEvent.IsManualLogout)
                {
                    _loginFormRequiredChanged.OnNext(ConnectionStateCode.ConnectionFailed);
                }

                break;

            case UciConnectionState.ConnectionStateFailed when wasConnected:
                Publish(OneHubServiceConnectionState.DisconnectedOrReconnectFailed, ConnectionStateCode.ConnectionFailed);
                _loginFormRequiredChanged.OnNext(ConnectionStateCode.ConnectionFailed);
                break;

            // Failed authentication leads to RecvUnauthenticated rather than
            // DisconnectedOrReconnectFailed, with its own error code.
            case UciConnectionState.ConnectionStateFailedAuthentication when wasConnected:
                Publish(OneHubServiceConnectionState.RecvUnauthenticated, ConnectionStateCode.UnauthenticatedGrpc);
                _loginFormRequiredChanged.OnNext(ConnectionStateCode.UnauthenticatedGrpc);
                break;
        }

        // Every UCI event reaches here, matched or not, after the status update, so subscribers
        // that call ServicesConnected see the new state.
        _uciConnectionStateChanged.OnNext(uciConnectionStateEvent);
        return Task.CompletedTask;
    }

    public void CleanUpData(bool userChanged)
    {
    }

    /// <summary>
    /// The stored status is replaced before it is emitted, so subscribers reading ServicesConnected
    /// during OnNext see the new value.
    /// </summary>
    private void Publish(OneHubServiceConnectionState servicesConnectionState, ConnectionStateCode? errorCode = null)
    {
        Logger.Debug($"Services connection {servicesConnectionState}, id {_connectionId}, error {errorCode}");
        _servicesConnectionStatus = new OneHubServicesConnectionStatus(_connectionId, servicesConnectionState, errorCode);
        _servicesConnectionStatusChanged.OnNext(_servicesConnectionStatus);
    }
}
