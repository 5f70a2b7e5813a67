/*
 * Call event raised for an incoming SIP call. It copies the account, call ids and optional headers
 * from SipIncomingCallInfo and logs them at debug level.
 */
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Models.Events;

public class SipIncomingCallEvent : EventBase
{
    private static readonly NLog.Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public override EventType EventType => EventType.SipIncomingCallEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.CallEvents;

    public int PjAccountId { get; set; }
    public int PjCallId { get; set; }
    public string SipCallId { get; set; }
    public string UciCallId { get; set; }
    public string AlertInfoHeader { get; set; }

    public string AssertedIdentity { get; set; }


    public SipIncomingCallEvent(SipIncomingCallInfo sipCall)
    {
        SipCallId = sipCall.SipCallId;
        PjAccountId = sipCall.AccountId;
        PjCallId = sipCall.CallId;
        AssertedIdentity = sipCall.AssertedIdentity;
        UciCallId = sipCall.UciCallId;
        AlertInfoHeader = sipCall.AlertInfoHeader;
        // The optional UCI call id, asserted identity and Alert-Info header are logged only when
        // they are non-empty.
        Logger.Debug($"SIP incoming call event: {SipCallId}, AccountId {PjAccountId}, CallId {PjCallId}");
        if (!string.IsNullOrEmpty(UciCallId)) Logger.Debug($"Related UCI Call ID: {UciCallId}");
        if (!string.IsNullOrEmpty(AssertedIdentity)) Logger.Debug($"Asserted identity: {AssertedIdentity}");
        if (!string.IsNullOrEmpty(AlertInfoHeader)) Logger.Debug($"AlertInfoHeader: {AlertInfoHeader}");
    }

    // parameterless constructor for deserializing
    public SipIncomingCallEvent()
    {
    }
}
