// Stand-in for the PBX: the calls. Each user sees a call as a leg of its own (a Call bean with its own id); the two
// legs of a call point at each other. Every change raises the call state to the leg's owner (and keeps the dialog with
// the owner's soft phone, PbxState.Phones.cs); ending a leg writes the owner's call list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public class Leg
    {
        public Call Call { get; init; }
        public PbxUser Owner { get; init; }
        public Leg Peer { get; set; }
        public DateTime Started { get; } = DateTime.UtcNow;
        public DateTime? Connected { get; set; }
        public bool Recorded { get; set; }

        /// <summary>The dialog with the owner's soft phone, null when there is none.</summary>
        public string SipCallId { get; set; }

        public int Dialogs { get; set; }

        /// <summary>A placed call that rings at its target once the own soft phone answered.</summary>
        public bool RingOnAnswer { get; set; }

        /// <summary>A callback on busy: the own phone rings instead of answering at once.</summary>
        public bool Recall { get; set; }

        /// <summary>The users whose redirect took this call already.</summary>
        public HashSet<PbxUser> RedirectedBy { get; } = new();

        /// <summary>The group whose call the leg took (a queue's account id), null for an own call.</summary>
        public string GroupId { get; set; }
    }

    public partial class PbxState
    {
        /// <summary>How long a blind transfer rings unanswered before it comes back to the one who transferred it.</summary>
        internal static readonly TimeSpan BlindTransferReturnTime = TimeSpan.FromSeconds(20);

        /// <summary>How long the PBX takes to let the target of a placed call ring: its answer to the request comes first.</summary>
        internal static readonly TimeSpan CallSetUpTime = TimeSpan.FromMilliseconds(500);

        public List<Leg> Legs { get; } = new();

        /// <summary>Conference rooms and their participants.</summary>
        internal Dictionary<string, List<(ConferenceCall Call, Leg Leg)>> Rooms { get; } = new();

        /// <summary>Waiting callbacks on busy by id: the caller and the busy user it waits for.</summary>
        internal Dictionary<string, (PbxUser Caller, PbxUser Busy)> Ccbs { get; } = new();

        /// <summary>The legs that ended, by call id (a callback on busy refers to one).</summary>
        internal Dictionary<string, Leg> Ended { get; } = new();

        internal Dictionary<string, Fax> Faxes { get; } = new();

        internal Dictionary<string, byte[]> FaxDocuments { get; } = new();

        /// <summary>The called user answers (on its phone): both legs are connected. For tests and a SIP stand-in.</summary>
        public void AnswerCall(string callId)
        {
            lock (this)
            {
                var leg = Leg(callId);
                if (leg.Call.getState() == CallState.RINGING && leg.Peer != null)
                {
                    Connect(leg, leg.Peer);
                }
            }
        }

        internal IEnumerable<Leg> LegsOf(PbxUser user) => Legs.Where(l => l.Owner == user);

        internal Leg Leg(string callId) => Legs.FirstOrDefault(l => l.Call.getId() == callId) ?? throw NotFound("call", callId);

        internal Leg PlaceCall(PbxUser caller, string number, string consultationOf = null, bool recall = false, bool ringLater = false)
        {
            var target = UserByNumber(number);
            var leg = NewLeg(caller, true, caller, number, target);
            leg.Recall = recall;
            leg.Call.setConsultationCall(consultationOf != null);
            leg.Call.setReferenceOfConsultation(consultationOf);
            SetState(leg, CallState.OUTGOING);
            // with the soft phone the PBX calls the own phone first and lets the target ring once it answered
            leg.RingOnAnswer = leg.SipCallId != null && !recall;
            if (ringLater && !leg.RingOnAnswer)
            {
                RingLater(leg);
            }
            else if (!leg.RingOnAnswer)
            {
                Ring(leg, target);
            }

            return leg;
        }

        /// <summary>Lets the target's phone ring for the calling leg, after its redirect; refused when it cannot take it.</summary>
        internal void Ring(Leg callerLeg, PbxUser target)
        {
            if (target is null && EnterQueue(callerLeg))
            {
                return;
            }

            if (Redirect(callerLeg, target))
            {
                return;
            }

            var busy = target != null && !target.CallWaiting && LegsOf(target).Any();
            if (target is null || target == callerLeg.Owner || target.DoNotDisturb || busy)
            {
                if (busy)
                {
                    RaiseCcbs(callerLeg.Call.getId(), callerLeg.Owner, CcbsCallState.AVAILABLE, target);
                }

                Hangup(callerLeg);
                return;
            }

            callerLeg.Call.setCalledName(target.Data.Name);
            callerLeg.Call.setAvatarHash(AvatarHash(target));
            callerLeg.Call.setJabberId(target.JabberId);
            callerLeg.Call.setInternalCall(true);
            var leg = NewLeg(target, false, callerLeg.Owner, callerLeg.Call.getCalledNumber(), target);
            leg.Call.setForwardType(callerLeg.Call.getForwardType());
            leg.Call.setForwarderCallerIdNumber(callerLeg.Call.getForwarderCallerIdNumber());
            leg.Call.setForwarderCallerIdName(callerLeg.Call.getForwarderCallerIdName());
            leg.Call.getSipCallIds().add($"{leg.Call.getId()}@{Host}");
            leg.Peer = callerLeg;
            callerLeg.Peer = leg;
            SetState(leg, CallState.INCOMING);
            SetState(leg, CallState.RINGING);
            SetState(callerLeg, CallState.RINGBACK);
            RaiseUserState(target);
            RaiseUserState(callerLeg.Owner);
            RedirectWhenUnanswered(callerLeg, leg);
        }

        /// <summary>The target of a placed call rings after the set-up time, if the call is still being placed.</summary>
        internal void RingLater(Leg callerLeg) => After(CallSetUpTime, () =>
        {
            if (Legs.Contains(callerLeg) && callerLeg.Peer == null && callerLeg.Call.getState() == CallState.OUTGOING)
            {
                Ring(callerLeg, UserByNumber(callerLeg.Call.getCalledNumber()));
            }
        });

        /// <summary>A call to a service of the PBX (the voicemail box), with no other user on it.</summary>
        internal Leg PlaceCallToService(PbxUser caller, string number)
        {
            var leg = NewLeg(caller, true, caller, number, null);
            SetState(leg, CallState.OUTGOING);
            return leg;
        }

        internal void Connect(Leg a, Leg b)
        {
            a.Peer = b;
            b.Peer = a;
            SetState(a, ConnectedState(a));
            SetState(b, ConnectedState(b));
            RaiseUserState(a.Owner);
            RaiseUserState(b.Owner);
        }

        /// <summary>Ends the leg and the leg of the other side.</summary>
        internal void Hangup(Leg leg)
        {
            var peer = leg.Peer;
            End(leg);
            if (peer != null && Legs.Contains(peer))
            {
                End(peer);
            }
        }

        /// <summary>Ends one leg: hung up for its owner, written to the owner's call list (and recordings); a mailbox's leg whose
        /// caller is still there leaves the voicemail.</summary>
        internal void End(Leg leg)
        {
            // a caller still in the mailbox leaves a message as long as it stayed there
            if (leg.Call.getState() == CallState.VOICEMAIL_LINKED && leg.Peer != null)
            {
                AddVoicemail(leg.Owner, leg.Peer.Owner, leg.Started);
            }

            Legs.Remove(leg);
            Ended[leg.Call.getId()] = leg;
            SetState(leg, CallState.HANGUP);
            LeaveQueue(leg);
            var call = leg.Call;
            var isCaller = call.isCaller().booleanValue();
            var entry = AddCallListEntry(leg.Owner, call, leg.Started, leg.Connected.HasValue, leg.GroupId);
            if (leg.Recorded)
            {
                var recording = new MonitorListEntry();
                recording.setId(NextId("rec"));
                recording.setCdrId(entry.getId());
                recording.setCallercallerid(call.getCallerNumber());
                recording.setCalledcallerid(call.getCalledNumber());
                recording.setCallbacknumber(isCaller ? call.getCalledNumber() : call.getCallerNumber());
                recording.setMonitortimestart(Millis(leg.Connected ?? leg.Started));
                recording.setMonitortimeend(Millis(DateTime.UtcNow));
                recording.setDuration(call.getDuration());
                leg.Owner.Recordings.Add(recording);
                Raise<UciMonitorListEvents>(leg.Owner, nameof(UciMonitorListEvents.newMonitorListEntry), recording);
            }

            RaiseUserState(leg.Owner);
            if (!LegsOf(leg.Owner).Any())
            {
                foreach (var ccbs in Ccbs.Where(c => c.Value.Busy == leg.Owner).ToList())
                {
                    // the busy user is free: the waiting callback ends and the PBX calls back, ringing the caller's phone
                    Ccbs.Remove(ccbs.Key);
                    SetState(Ended[ccbs.Key], CallState.HANGUP);
                    PlaceCall(ccbs.Value.Caller, leg.Owner.Data.Number, recall: true);
                }
            }
        }

        /// <summary>Writes an ended call, as the owner saw it, to the owner's call list (of the group, when it is a group's call).</summary>
        internal CallListEntry AddCallListEntry(PbxUser owner, Call call, DateTime started, bool connected, string groupId)
        {
            var isCaller = call.isCaller().booleanValue();
            var peerUser = isCaller ? UserByNumber(call.getCalledNumber()) : UserByNumber(call.getCallerNumber());
            var entry = new CallListEntry();
            entry.setId(NextId("cdr"));
            entry.setGroupId(groupId);
            entry.setDirection(isCaller ? CallDirection.OUTBOUND : CallDirection.INBOUND);
            entry.setResult(connected ? CallResult.NORMAL : CallResult.MISSED);
            entry.setCallerNumber(call.getCallerNumber());
            entry.setCalledNumber(call.getCalledNumber());
            entry.setCallDescription(isCaller ? call.getCalledName() : call.getCallerName());
            entry.setCallerJabberId(call.getJabberId());
            entry.setCallPartnerAccountId(peerUser?.AccountId.ToString() ?? string.Empty);
            entry.setStartTime(Millis(started));
            entry.setDuration((int)(call.getDuration() / 1000));
            owner.CallList.Add(entry);
            Raise<UciCallListEvents>(owner, nameof(UciCallListEvents.newCallListEntry), entry);
            return entry;
        }

        internal void RaiseCcbs(string callId, PbxUser caller, CcbsCallState state, PbxUser busy)
        {
            var call = new CcbsCall();
            call.setId(callId);
            call.setCcbsCallState(state);
            call.setCallerNumber(caller.Data.Number);
            call.setCalledNumber(busy.Data.Number);
            Raise<UciCcbsCallEvents>(caller, nameof(UciCcbsCallEvents.receiveCcbsCallState), call);
        }

        internal void SetState(Leg leg, CallState state)
        {
            leg.Call.setState(state);
            if (state == CallState.CONNECTED)
            {
                leg.Connected ??= DateTime.UtcNow;
            }

            leg.Call.setDuration(leg.Connected.HasValue ? (long)(DateTime.UtcNow - leg.Connected.Value).TotalMilliseconds : 0);
            Raise<UciCallEvents>(leg.Owner, nameof(UciCallEvents.receiveCallState), leg.Call);
            SyncPhone(leg);
        }

        /// <summary>CONSULT for a leg of a consultation whose other call is still there, else CONNECTED.</summary>
        internal CallState ConnectedState(Leg leg) =>
            LegsOf(leg.Owner).Any(l => l.Call.isConsultationCall() && l.Call.getReferenceOfConsultation() == leg.Call.getId()
                || leg.Call.isConsultationCall() && leg.Call.getReferenceOfConsultation() == l.Call.getId())
                ? CallState.CONSULT : CallState.CONNECTED;

        /// <summary>After a transfer: each of the two legs now has the other's owner as its other side.</summary>
        internal static void Bridge(Leg a, Leg b)
        {
            foreach (var (leg, other) in new[] { (a, b.Owner), (b, a.Owner) })
            {
                if (leg.Call.isCaller().booleanValue())
                {
                    leg.Call.setCalledNumber(other.Data.Number);
                    leg.Call.setCalledName(other.Data.Name);
                }
                else
                {
                    leg.Call.setCallerNumber(other.Data.Number);
                    leg.Call.setCallerName(other.Data.Name);
                }

                leg.Call.setJabberId(other.JabberId);
                leg.Call.setAvatarHash(AvatarHash(other));
            }
        }

        /// <summary>A blind transfer that still rings comes back to the one who transferred it.</summary>
        internal void ReturnBlindTransfer(Leg caller, PbxUser transferrer)
        {
            var ringing = caller.Peer;
            if (!Legs.Contains(caller) || ringing?.Call.getState() != CallState.RINGING)
            {
                return;
            }

            caller.Peer = ringing.Peer = null;
            End(ringing);
            caller.Call.setCalledNumber(transferrer.Data.Number);
            Ring(caller, transferrer);
        }

        /// <summary>Runs the action later, under the lock.</summary>
        internal void After(TimeSpan delay, Action action)
        {
            var due = DateTime.UtcNow + delay;
            _ = Task.Run(async () =>
            {
                // Task.Delay may end a little before the wall clock that stamps the legs has moved on by the delay.
                while (DateTime.UtcNow < due)
                {
                    await Task.Delay(due - DateTime.UtcNow + TimeSpan.FromMilliseconds(1));
                }

                lock (this)
                {
                    action();
                }
            });
        }

        internal static long Millis(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds();

        /// <summary>A new leg of the owner; the caller shows the display number it chose (setDisplayNumberId), else its own.</summary>
        internal Leg NewLeg(PbxUser owner, bool isCaller, PbxUser caller, string calledNumber, PbxUser called)
        {
            var call = new Call();
            call.setId(NextId("call"));
            call.setCaller(java.lang.Boolean.valueOf(isCaller));
            call.setCallerNumber(caller.DisplayNumberId ?? caller.Data.Number);
            call.setCallerName(caller.Data.Name);
            call.setCalledNumber(calledNumber);
            call.setCalledName(called?.Data.Name ?? string.Empty);
            call.setJabberId(isCaller ? called?.JabberId : caller.JabberId);
            call.setInternalCall(called != null);
            call.setAvatarHash(AvatarHash(isCaller ? called : caller));
            var leg = new Leg { Call = call, Owner = owner };
            Legs.Add(leg);
            return leg;
        }
    }
}
