/*
 * Tracks one SIP call from PJSUA events and reduces its detailed invite state to a coarse call
 * state. The constructor takes the first call-state event, and later call-state and incoming-call
 * events go through Update. Update's setters copy only values that changed, and they ignore a null
 * or empty identity, UCI id or alert info. Each real change, including a change of the derived
 * CallState, raises ChangedSinceLastDump. DumpToStringBuilder clears that flag when it writes the
 * call out, so a caller can dump only the calls that changed since the previous dump.
 */
using System;
using System.Text;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Models.Calls
{
    public class SipCall
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Raised by each setter below that actually changes a value, and by UpdateSipCallState;
        /// cleared only by DumpToStringBuilder.
        /// </summary>
        internal bool ChangedSinceLastDump { get; private set; }

        public enum SipCallInviteState
        {
            PjsipInvStateNull = 0,
            PjsipInvStateCalling = 1,
            PjsipInvStateIncoming = 2,
            PjsipInvStateEarly = 3,
            PjsipInvStateConnecting = 4,
            PjsipInvStateConfirmed = 5,
            PjsipInvStateDisconnected = 6
        }

        /// <summary>
        /// Coarse state that only UpdateSipCallState derives; no event sets it directly.
        /// </summary>
        public enum SipCallState
        {
            None = 0,
            Calling = 1,
            Ringing = 2,
            Connected = 3,
            Disconnected = 4
        }

        public int PjAccountId { get; }
        public int PjCallId { get; }

        public SipCallInviteState PjCallInviteInviteState { get; private set; }
        public SipCallState CallState { get; private set; }
        public int SipStatusCode { get; private set; }
        public string SipStatusText { get; private set; }

        public string SipCallId { get; }
        public string UciCallId { get; private set; }
        public string AlertInfoHeader { get; private set; }
        public string AssertedIdentity { get; private set; }
        /// <summary>
        /// These three are set from inside the assembly. Setting Answered does not recompute
        /// CallState until the next Update call.
        /// </summary>
        public string CallGroupId { get; internal set; }
        public bool Answered { get; internal set; }
        public bool HangUpCalled { get; internal set; }

        public bool IsDisconnected => CallState == SipCallState.Disconnected;
        public bool IsRinging => CallState == SipCallState.Ringing;
        public bool IsConnected => CallState == SipCallState.Connected;

        public SipCall(SipCallStateEvent sipCallStateEvent)
        {
            // Initial update for SIP call dump functionality
            ChangedSinceLastDump = true;

            // Set before UpdateSipCallState so the first derivation compares against None. An
            // Early event without status 180 therefore leaves a new call at None.
            CallState = SipCallState.None;

            SipCallId = sipCallStateEvent.SipCallId;
            PjAccountId = sipCallStateEvent.PjAccountId;
            PjCallId = sipCallStateEvent.PjCallId;
            PjCallInviteInviteState = sipCallStateEvent.PjCallInviteInviteState;
            SipStatusCode = sipCallStateEvent.SipStatusCode;
            SipStatusText = sipCallStateEvent.SipStatusText;
            AssertedIdentity = sipCallStateEvent.AssertedIdentity;

            UpdateSipCallState();
        }

        /// <summary>
        /// A call-state event can replace the status text with null, but a null or empty asserted
        /// identity keeps the previous value.
        /// </summary>
        public void Update(SipCallStateEvent sipCallStateEvent)
        {
            SetInviteState(sipCallStateEvent.PjCallInviteInviteState);
            SetSipStatusCode(sipCallStateEvent.SipStatusCode);
            SetSipStatusText(sipCallStateEvent.SipStatusText);
            SetAssertedIdentity(sipCallStateEvent.AssertedIdentity);

            UpdateSipCallState();
        }

        /// <summary>
        /// Only fills in fields, and empty values never overwrite earlier ones. CallState is still
        /// recomputed, so a change of Answered since the last update can take effect here.
        /// </summary>
        public void Update(SipIncomingCallEvent sipIncomingCallEvent)
        {
            SetUciCallId(sipIncomingCallEvent.UciCallId);
            SetAlertInfoHeader(sipIncomingCallEvent.AlertInfoHeader);
            SetAssertedIdentity(sipIncomingCallEvent.AssertedIdentity);

            UpdateSipCallState();
        }

        private void SetInviteState(SipCallInviteState sipCallInviteState)
        {
            if (sipCallInviteState == PjCallInviteInviteState)
            {
                return;
            }

            PjCallInviteInviteState = sipCallInviteState;

            ChangedSinceLastDump = true;
        }

        private void SetSipStatusCode(int sipStatusCode)
        {
            if (sipStatusCode == SipStatusCode)
            {
                return;
            }

            SipStatusCode = sipStatusCode;

            ChangedSinceLastDump = true;
        }

        private void SetSipStatusText(string sipStatusText)
        {
            // string.Equals treats two nulls as equal, so null to null does not count as a change.
            if (string.Equals(sipStatusText, SipStatusText))
            {
                return;
            }

            SipStatusText = sipStatusText;

            ChangedSinceLastDump = true;
        }

        private void SetAssertedIdentity(string assertedIdentity)
        {
            if (string.IsNullOrEmpty(assertedIdentity))
            {
                return;
            }

            if (string.Equals(assertedIdentity, AssertedIdentity))
            {
                return;
            }

            AssertedIdentity = assertedIdentity;

            ChangedSinceLastDump = true;
        }

        private void SetUciCallId(string uciCallId)
        {
            if (string.IsNullOrEmpty(uciCallId))
            {
                return;
            }

            if (string.Equals(uciCallId, UciCallId))
            {
                return;
            }

            UciCallId = uciCallId;

            ChangedSinceLastDump = true;
        }

        private void SetAlertInfoHeader(string alertInfoHeader)
        {
            if (string.IsNullOrEmpty(alertInfoHeader))
            {
                return;
            }

            if (string.Equals(alertInfoHeader, AlertInfoHeader))
            {
                return;
            }

            AlertInfoHeader = alertInfoHeader;

            ChangedSinceLastDump = true;
        }

        /// <summary>
        ///     See: https://www.pjsip.org/pjsip/docs/html/structpjsip__inv__session.htm#af1f9a5e55c07d1168b080cc9cdf92252
        /// </summary>
        private void UpdateSipCallState()
        {
            // Remembered so the flag is raised only when the derived state really moves.
            SipCallState previousCallState = CallState;

            switch (PjCallInviteInviteState)
            {
                case SipCallInviteState.PjsipInvStateCalling:
                    CallState = SipCallState.Calling;
                    break;
                // An answered call counts as connected. Otherwise status 180 means ringing, and
                // any other code leaves CallState as it was; for example, a 183 after Calling
                // stays Calling.
                case SipCallInviteState.PjsipInvStateEarly:
                    if (Answered)
                    {
                        CallState = SipCallState.Connected;
                        break;
                    }

                    if (SipStatusCode == 180)
                    {
                        CallState = SipCallState.Ringing;
                    }

                    break;
                case SipCallInviteState.PjsipInvStateConnecting:
                case SipCallInviteState.PjsipInvStateConfirmed:
                    CallState = SipCallState.Connected;
                    break;
                case SipCallInviteState.PjsipInvStateDisconnected:
                    CallState = SipCallState.Disconnected;
                    break;
                // Incoming (2) also lands here, so an arriving call stays None until it reaches
                // Early with 180 or a later state.
                case SipCallInviteState.PjsipInvStateNull:
                default:
                    CallState = SipCallState.None;
                    break;
            }

            if (CallState != previousCallState)
            {
                ChangedSinceLastDump = true;
            }
        }

        internal void DumpToStringBuilder(StringBuilder builder)
        {
            // Cleared before writing, so the flag only reflects changes made after this dump.
            ChangedSinceLastDump = false;

            // Each call block opens with a ~~~ separator line. CallGroupId and HangUpCalled are
            // not written.
            builder.AppendLine("~~~");
            builder.AppendLine($"SIP Call ID:               {SipCallId}");
            builder.AppendLine($"PJ Account ID:             {PjAccountId}");
            builder.AppendLine($"PJ Call ID:                {PjCallId}");
            builder.AppendLine($"PJ Invite state:           {PjCallInviteInviteState}");
            builder.AppendLine($"SIP Status Code:           {SipStatusCode}");
            builder.AppendLine($"SIP Status Text:           {SipStatusText}");
            builder.AppendLine($"SIP Call state :           {CallState}");
            builder.AppendLine($"Asserted identity:         {AssertedIdentity}");
            builder.AppendLine($"Alert info:                {AlertInfoHeader}");
            builder.AppendLine($"UCI call ID:               {UciCallId}");
            builder.AppendLine($"Answered:                  {Answered}");
        }
    }
}
