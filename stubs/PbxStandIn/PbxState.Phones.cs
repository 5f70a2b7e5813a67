// Stand-in for the PBX: the calls it sets up with the soft phones (SipRegistrar). While a leg carries audio and its
// owner's primary phone is the registered soft phone, the leg has a dialog with that phone: INVITE when it starts
// (answered by the phone at once, Alert-Info auto-answer, unless the phone is to ring), BYE when it stops (hold,
// leaving a conference, hang-up). The phone's ANSWER and BYE act on the leg as on a phone of the PBX.
using System.Linq;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public partial class PbxState
    {
        private static readonly CallState[] AudioStates =
        {
            CallState.OUTGOING, CallState.RINGBACK, CallState.RINGING, CallState.CONNECTED, CallState.CONSULT, CallState.CONFERENCE_ACTIVE
        };

        /// <summary>The port of the registrar, as registerSipPhone tells it.</summary>
        public int SipPort { get; internal set; }

        /// <summary>Starts or ends the dialog of the leg with its owner's soft phone, after a change of the leg.</summary>
        internal void SyncPhone(Leg leg)
        {
            var owner = leg.Owner;
            var phone = owner.PrimaryPhoneId == owner.SoftPhoneId ? owner.SoftPhone : null;
            var needsPhone = Legs.Contains(leg) && AudioStates.Contains(leg.Call.getState());
            if (needsPhone && leg.SipCallId == null && phone != null)
            {
                var call = leg.Call;
                var ringing = call.getState() == CallState.RINGING || leg.Recall;
                var (name, number) = call.isCaller().booleanValue() ? (call.getCalledName(), call.getCalledNumber()) : (call.getCallerName(), call.getCallerNumber());
                leg.SipCallId = leg.Dialogs++ == 0 ? $"{call.getId()}@{Host}" : $"{call.getId()}-{leg.Dialogs}@{Host}";
                phone.Send("INVITE", leg.SipCallId, call.getId(), ringing ? string.Empty : "info=alert-autoanswer", $"\"{name}\" <sip:{number}@{Host}>");
            }
            else if (!needsPhone && leg.SipCallId != null)
            {
                owner.SoftPhone?.Send("BYE", leg.SipCallId);
                leg.SipCallId = null;
            }
        }

        /// <summary>The phone took the call: a ringing leg is answered, a placed call now rings at its target.</summary>
        internal void PhoneAnswered(string sipCallId)
        {
            var leg = Legs.FirstOrDefault(l => l.SipCallId == sipCallId);
            if (leg?.Call.getState() == CallState.RINGING && leg.Peer != null)
            {
                Connect(leg, leg.Peer);
            }
            else if (leg is { RingOnAnswer: true })
            {
                leg.RingOnAnswer = false;
                RingLater(leg);
            }
        }

        /// <summary>The phone hung up or declined: the call ends.</summary>
        internal void PhoneHungUp(string sipCallId)
        {
            var leg = Legs.FirstOrDefault(l => l.SipCallId == sipCallId);
            if (leg != null)
            {
                leg.SipCallId = null;
                Hangup(leg);
            }
        }
    }
}
