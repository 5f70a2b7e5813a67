/*
 * Call event that snapshots a SipCallInfo's account id, call id, invite state, SIP status and
 * asserted identity into settable properties and logs them at debug level. The SipCallInfo
 * constructor reads each value once, so later changes to the source are not reflected. The
 * parameterless constructor leaves every field at its default except the invite state.
 */
using CYTEREN.Domain.Models.Calls;
using static CYTEREN.Domain.Models.Calls.SipCall;
using SolvaRia.Utils.Utils;
using NLog;

namespace CYTEREN.Domain.Models.Events
{
    public class SipCallStateEvent : EventBase
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        
        public override EventType EventType => EventType.SipCallStateEvent;

        public override EventTypeFilter EventFilter => EventTypeFilter.CallEvents;

        public int PjAccountId { get; set; }

        public int PjCallId { get; set; }

        public SipCallInviteState PjCallInviteInviteState { get; set; }

        public int SipStatusCode { get; set; }

        public string SipStatusText { get; set; }

        public string SipCallId { get; set; }

        /// <summary>
        /// Caller id for this call. 
        /// </summary>
        public string AssertedIdentity { get; set; }

        /// <summary>
        /// Sip call info state changed.
        /// </summary>
        public SipCallStateEvent(SipCallInfo sipCall)
        {
            SipCallId = sipCall.SipCallId;
            PjAccountId = sipCall.AccountId;
            PjCallId = sipCall.CallId;
            // The cast converts the raw invite state to SipCallInviteState without any range
            // check, so an unknown value passes through unchanged.
            PjCallInviteInviteState = (SipCallInviteState) sipCall.CallInviteState;
            SipStatusCode = sipCall.SipStatusCode;
            SipStatusText = sipCall.SipStatusText;
            AssertedIdentity = sipCall.AssertedIdentity;
            Logger.Debug($"SIP call state event: {SipCallId}, AccountId {PjAccountId}, CallId {PjCallId}");
            Logger.Debug($"InviteState: {PjCallInviteInviteState}, StatusCode: {SipStatusCode} {SipStatusText}");
            // The caller id line is logged only when an identity is present, which keeps empty
            // values out of the log.
            if (!string.IsNullOrEmpty(AssertedIdentity))
                Logger.Debug("Asserted identity: " + AssertedIdentity);
        }

        public SipCallStateEvent()
        {
            // Every other property stays 0 or null until the caller sets it.
            PjCallInviteInviteState = SipCallInviteState.PjsipInvStateNull;
        }
    }
}
