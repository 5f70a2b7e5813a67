/*
 * Turns the native SIP stack's callbacks for its account into events on the event service.
 * Registration state, incoming calls and call-state changes each become an enqueued event. With a
 * null event service the callbacks are only logged.
 */
using NLog;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.SIP;

public class SipUserAgent : SipUserAgentBase
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private readonly IEventService _eventService;

    /// <summary>
    /// The event service may be null, since SipService passes whatever it resolved.
    /// </summary>
    public SipUserAgent(IEventService eventService)
    {
        _eventService = eventService;
    }

    public override void OnSipRegState(SipRegistrationState regState)
    {
        // A registration state for a different account is logged as an error but still enqueued.
        if (regState.AccountId != GetAccountId())
        {
            Logger.Error($"SipUserAgent for account {GetAccountId()} receives event for other account {regState.AccountId}");
        }

        Logger.Trace($"Account {regState.AccountId} registered: {regState.IsRegistered}, " +
                           $"{regState.SipStatusCode} {regState.SipStatusText}, {regState.ErrorCode}");
        _eventService?.Enqueue(new SipRegistrationStateEvent(regState));
    }

    public override void OnSipIncomingCall(SipIncomingCallInfo sipIncomingCallInfo)
    {
        // Incoming calls and call states are forwarded without any account check.
        Logger.Trace($"Account {sipIncomingCallInfo.AccountId} PjSUA Call: {sipIncomingCallInfo.CallId}, {sipIncomingCallInfo.SipCallId}");
        _eventService?.Enqueue(new SipIncomingCallEvent(sipIncomingCallInfo));
    }

    public override void OnSipCallState(SipCallInfo sipCallInfo)
    {
        Logger.Trace($"Account {sipCallInfo.AccountId} PjSUA Call: {sipCallInfo.CallId}, {sipCallInfo.SipCallId}, INVITE state: {sipCallInfo.CallInviteState}, {sipCallInfo.SipStatusCode} {sipCallInfo.SipStatusText}");
        _eventService?.Enqueue(new SipCallStateEvent(sipCallInfo));
    }
}
