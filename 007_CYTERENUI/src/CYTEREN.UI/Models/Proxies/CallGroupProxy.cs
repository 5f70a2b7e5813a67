/*
 * Wraps a CallGroup domain object in a bindable view model. The constructor first copies the
 * group's current state into notifying properties, then subscribes to the group's change streams
 * so later updates flow into the same properties. SetAndRaise raises PropertyChanged only when a
 * value actually differs. The primary participant gets its own CallParticipantProxy, which is
 * swapped out whenever the group reports a different primary participant. Identity and collection
 * members read straight through to the group and raise no notifications.
 */
namespace CYTEREN.UI.Models.Proxies;

using DynamicData.Binding;

using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Helper.Extensions;

using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public sealed class CallGroupProxy : AbstractNotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Makes Dispose idempotent: a second call returns without touching _cleanUp again.
    /// </summary>
    private bool _disposed;

    #region Private Fields

    /// <summary>
    /// Source model for the read-through properties below. They query it on every access, so they
    /// show current values, but bindings get no change notification for them.
    /// </summary>
    private readonly CallGroup _callGroup;
    private CallParticipantProxy? _primaryCallParticipantProxy;
    private OneHubCallState _callState;
    private DateTime _connectedTimestamp;
    private bool _callConnected;
    
    private bool _isConferenceAdmin;
    
    private bool _isMutePossible;
    private bool _isMuted;
    
    #endregion

    #region Public Properties - Model

    public CallParticipantProxy? PrimaryCallParticipantProxy
    {
        get => _primaryCallParticipantProxy;
        set => SetAndRaise(ref _primaryCallParticipantProxy, value);
    }
    public OneHubCallState CallState
    {
        get => _callState;
        set => SetAndRaise(ref _callState, value);
    }
    public DateTime ConnectedTimestamp
    {
        get => _connectedTimestamp;
        set => SetAndRaise(ref _connectedTimestamp, value);
    }
    public bool CallConnected
    {
        get => _callConnected;
        set => SetAndRaise(ref _callConnected, value);
    }
    public bool IsConferenceAdmin
    {
        get => _isConferenceAdmin;
        set => SetAndRaise(ref _isConferenceAdmin, value);
    }
    public bool IsMutePossible
    {
        get => _isMutePossible;
        set => SetAndRaise(ref _isMutePossible, value);
    }
    public bool IsMuted
    {
        get => _isMuted;
        set => SetAndRaise(ref _isMuted, value);
    }
    #endregion

    #region Public Properties

    public string CallGroupId => _callGroup.CallGroupId;
    public string? PrimaryCallParticipantId => _callGroup.PrimaryCallParticipant?.CallParticipantId;
    public OneHubCallDirection CallDirection => _callGroup.CallDirection;
    
    public ObservableCollection<CallParticipant> CallParticipants => _callGroup.CallParticipants;
    public bool IsOutbound => _callGroup.IsOutbound;
    public bool IsConsultationCall => _callGroup.IsConsultationCall;

    #endregion
    
    private readonly CompositeDisposable _cleanUp = new();

    #region Construction
    public CallGroupProxy(CallGroup callGroup)
    {
        _callGroup = callGroup;
        // The group's primary participant may be null, in which case the proxy starts as null
        // rather than wrapping anything.
        PrimaryCallParticipantProxy = CreateCallParticipantProxy(callGroup.PrimaryCallParticipant);
        
        CallState = callGroup.CallState;
        ConnectedTimestamp = callGroup.ConnectedTimestamp;
        // Derived rather than copied. For example, an initial state of OnHold gives CallConnected
        // false, while Connected gives true.
        CallConnected = IsConnected(callGroup.CallState);
        // IsMutePossible and IsMuted are not seeded here; they stay false until the first value
        // arrives on their change streams.
        IsConferenceAdmin = callGroup.IsOwnConferenceAdmin;
        
        // DistinctUntilChanged drops repeated states, so CallConnected is recomputed only on a
        // real change. Each stream is handed to Track with _cleanUp, tying its lifetime to
        // Dispose.
        callGroup.CallStateChanged
            .DistinctUntilChanged()
            .Track(value =>
            {
                CallState = value;
                CallConnected = IsConnected(value);
            }, _cleanUp);
        
        callGroup.PrimaryCallParticipantChanged
            .DistinctUntilChanged()
            .Track(value =>
            {
                // The outgoing proxy is disposed before being replaced so it stops tracking the
                // old participant. DistinctUntilChanged keeps the same participant from being torn
                // down and rewrapped.
                PrimaryCallParticipantProxy?.Dispose();
                PrimaryCallParticipantProxy = CreateCallParticipantProxy(value);
            }, _cleanUp);

        callGroup.ConnectedTimestampChanged
            .Track(value => ConnectedTimestamp = value, _cleanUp);
        callGroup.IsConferenceAdminChanged
            .Track(value => IsConferenceAdmin = value, _cleanUp);
        callGroup.IsMutePossibleChanged
            .Track(value => IsMutePossible = value, _cleanUp);
        callGroup.IsMutedChanged
            .Track(value => IsMuted = value, _cleanUp);
    }
    
    /// <summary>
    /// Passes straight through to the group; the caller subscribes to and owns the returned stream,
    /// which _cleanUp does not hold.
    /// </summary>
    public IObservable<DynamicData.IChangeSet<CallParticipant>> ConnectConferenceParticipants() => _callGroup.ConnectConferenceParticipants();

    private CallParticipantProxy? CreateCallParticipantProxy(CallParticipant? callParticipant)
    {
        if (callParticipant is not null)
        {
            return new CallParticipantProxy(callParticipant);
        }
        return null;
    }

    /// <summary>
    /// Only OnHold, MonitorRinging and MonitorConnected map to false. Every other state, including
    /// Idle, Busy, failure states and any unlisted value, maps to true.
    /// </summary>
    private bool IsConnected(OneHubCallState callState) => callState switch
    {
        OneHubCallState.Ringing => true,
        OneHubCallState.OnHold => false,
        OneHubCallState.Connected => true,
        OneHubCallState.MonitorRinging => false,
        OneHubCallState.MonitorConnected => false,
        OneHubCallState.Idle => true,
        OneHubCallState.Busy => true,
        OneHubCallState.CongestionPressure => true,
        OneHubCallState.OperationFailed => true,
        _ => true
    };
    #endregion

    public void Dispose()
    {
        if (_disposed) return;
        
        _cleanUp?.Dispose();
        
        _disposed = true;
    }
}
