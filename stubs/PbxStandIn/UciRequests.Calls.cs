// Stand-in for the PBX: the answers to the call, call list, CCBS and conference requests of one session's user.
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;

namespace PbxStandIn
{
    internal sealed partial class UciRequests : UciCallRequests, UciCallListRequests, UciCcbsCallRequests, UciConferenceCallRequests
    {
        private Dictionary<string, List<(ConferenceCall Call, Leg Leg)>> Rooms => _state.Rooms;

        public string placeCallWithPhone(string number, string phoneId, string displayNumberId) => _state.PlaceCall(User, number, ringLater: true).Call.getId();

        public string placeConsultationCallWithPhone(string number, string phoneId, string displayNumberId, string callId)
        {
            hold(callId);
            return _state.PlaceCall(User, number, callId).Call.getId();
        }

        public void hangupCall(string callId)
        {
            var room = Rooms.FirstOrDefault(r => r.Value.Any(p => p.Call.getId() == callId));
            if (room.Key != null)
            {
                Leave(room.Key, room.Value.First(p => p.Call.getId() == callId));
                return;
            }

            _state.Hangup(OwnLeg(callId));
        }

        public void hold(string callId) => _state.SetState(OwnLeg(callId), CallState.PARKED);

        public void resume(string callId, string phoneId) => _state.SetState(OwnLeg(callId), _state.ConnectedState(OwnLeg(callId)));

        public void parkAndOrbit(string callId, string number, string phoneId) => hold(callId);

        public void switchPhone(string callId) => _state.SetState(OwnLeg(callId), OwnLeg(callId).Call.getState());

        public void playDtmf(string callId, string dtmf) => OwnLeg(callId);

        public void monitor(string callId) => OwnLeg(callId).Recorded = true;

        /// <summary>Connects the other sides of two of the user's calls; the user's own legs end.</summary>
        public void transfer(string activeCallId, string heldCallId)
        {
            var active = OwnLeg(activeCallId);
            var held = OwnLeg(heldCallId);
            var (activePeer, heldPeer) = (active.Peer, held.Peer);
            active.Peer = held.Peer = null;
            _state.End(active);
            _state.End(held);
            if (activePeer == null || heldPeer == null)
            {
                return;
            }

            PbxState.Bridge(activePeer, heldPeer);
            if (heldPeer.Call.getState() == CallState.RINGING)
            {
                (activePeer.Peer, heldPeer.Peer) = (heldPeer, activePeer);
                _state.SetState(activePeer, CallState.RINGBACK);
                return;
            }

            _state.Connect(activePeer, heldPeer);
        }

        public void transferConsultationCall(string callId)
        {
            var leg = OwnLeg(callId);
            var consultation = leg.Call.isConsultationCall() ? leg
                : _state.LegsOf(User).FirstOrDefault(l => l.Call.getReferenceOfConsultation() == callId) ?? throw PbxState.NotFound("consultation of", callId);
            transfer(consultation.Call.getId(), consultation.Call.getReferenceOfConsultation());
        }

        public void transferToConferenceConsultationCall(string callId)
        {
            var leg = OwnLeg(callId);
            var reference = leg.Call.isConsultationCall() ? leg.Call.getReferenceOfConsultation()
                : _state.LegsOf(User).FirstOrDefault(l => l.Call.getReferenceOfConsultation() == callId)?.Call.getId();
            conference(Bean.List(new[] { callId, reference }), string.Empty);
        }

        /// <summary>The user's call is forwarded to the voicemail box: the caller leaves a message there.</summary>
        public void transferToVoicemailBox(string callId, string mailboxId)
        {
            var leg = OwnLeg(callId);
            var owner = _state.Users.FirstOrDefault(u => u.Mailbox.getId() == mailboxId) ?? throw PbxState.NotFound("mailbox", mailboxId);
            var callerLeg = leg.Peer;
            if (callerLeg == null)
            {
                _state.Hangup(leg);
                _state.AddVoicemail(owner, User, System.DateTime.UtcNow);
            }
            else
            {
                leg.Peer = callerLeg.Peer = null;
                _state.End(leg);
                _state.LinkToMailbox(callerLeg, owner);
            }
        }

        /// <summary>A ringing call rings at another number instead; a connected one (a blind transfer) comes back when nobody answers.</summary>
        public void forward(string callId, string number)
        {
            var leg = OwnLeg(callId);
            var caller = leg.Peer ?? throw PbxState.NotFound("caller of", callId);
            var transferrer = leg.Call.getState() == CallState.CONNECTED ? User : null;
            leg.Peer = caller.Peer = null;
            _state.End(leg);
            caller.Call.setForwardType(ForwardType.CALL_FORWARD_UNCONDITIONAL);
            caller.Call.setForwarderCallerIdNumber(User.Data.Number);
            caller.Call.setForwarderCallerIdName(User.Data.Name);
            caller.Call.setCalledNumber(number);
            _state.Ring(caller, _state.UserByNumber(number));
            if (transferrer != null)
            {
                _state.After(PbxState.BlindTransferReturnTime, () => _state.ReturnBlindTransfer(caller, transferrer));
            }
        }

        /// <summary>The mailbox's owner takes over the caller talking to the mailbox, on the own phone.</summary>
        public void grabVoicemailBoxCallerWithPhone(string callId, string phoneId)
        {
            var box = OwnLeg(callId);
            var caller = box.Peer ?? throw PbxState.NotFound("caller of", callId);
            box.Peer = caller.Peer = null;
            _state.End(box);
            _state.Connect(caller, _state.NewLeg(User, false, caller.Owner, User.Data.Number, User));
        }

        public List getCallIds() => Bean.List(_state.LegsOf(User).Select(l => l.Call.getId()));

        public Call getCallState(string callId) => OwnLeg(callId).Call;

        public void getCurrentMessageWaitingState() => _state.RaiseMessageWaiting(User);

        public byte[] getImageOfHash(string hash) => _state.AvatarOfHash(hash);

        public ListResult getCallList(long endTime, long startTime, CallDirection direction, CallResult result, string groupId,
            CallListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count) =>
            Page(User.CallList.Where(e => (direction == null || direction == CallDirection.BOTH || e.getDirection() == direction)
                                          && (result == null || result == CallResult.BOTH || e.getResult() == result)
                                          && InGroup(e.getGroupId(), groupId)),
                e => e.getStartTime(), startTime, endTime, orderDirection, startOffset, count);

        /// <summary>No group asked: every entry; NON_GROUP: the own calls (of no group); else the calls of that group.</summary>
        private static bool InGroup(string entryGroupId, string groupId) =>
            string.IsNullOrEmpty(groupId) || (groupId == "NON_GROUP" ? string.IsNullOrEmpty(entryGroupId) : entryGroupId == groupId);

        public void deleteCallListEntries(List ids)
        {
            User.CallList.RemoveAll(e => Contains(ids, e.getId()));
            _state.Raise<UciCallListEvents>(User, nameof(UciCallListEvents.deletedCallListEntries), ids);
        }

        public void setCallListEntryComment(string id, string comment) => UpdateCallListEntry(id, e =>
        {
            e.setComment(comment);
            e.setCommentAuthor(User.Data.Name);
            e.setCommentModified(PbxState.Millis(System.DateTime.UtcNow));
        });

        public void clearCallListEntryComment(string id) => setCallListEntryComment(id, string.Empty);

        public void setCallListEntryCalledBack(string id, bool calledBack) => UpdateCallListEntry(id, e =>
        {
            e.setCalledBack(calledBack);
            e.setCalledBackAuthor(User.Data.Name);
            e.setCalledBackModified(PbxState.Millis(System.DateTime.UtcNow));
        });

        /// <summary>Asks for a callback once the called user is free again (the call waits in state CCBS); asked again, gives it up.</summary>
        public void ccbs(string callId)
        {
            var leg = _state.Ended.TryGetValue(callId, out var ended) && ended.Owner == User ? ended : OwnLeg(callId);
            if (_state.Ccbs.Remove(callId))
            {
                _state.SetState(leg, CallState.HANGUP);
                return;
            }

            var busy = _state.UserByNumber(leg.Call.getCalledNumber()) ?? throw PbxState.NotFound("user", leg.Call.getCalledNumber());
            _state.Ccbs[callId] = (User, busy);
            _state.SetState(leg, CallState.CCBS);
            _state.RaiseCcbs(callId, User, CcbsCallState.INACTIVE, busy);
        }

        /// <summary>The offer of a callback on busy is declined.</summary>
        public void removeAvailableCcbs(string callId)
        {
            var leg = _state.Ended.TryGetValue(callId, out var ended) && ended.Owner == User ? ended : OwnLeg(callId);
            _state.Ccbs.Remove(callId);
            _state.RaiseCcbs(callId, User, CcbsCallState.INACTIVE, _state.UserByNumber(leg.Call.getCalledNumber()) ?? User);
        }

        public List getAllConferences() => Bean.List(Rooms.Where(r => r.Value.Any(p => p.Leg.Owner == User)).Select(r => r.Key));

        public List getAllConferenceCallsInRoom(string roomId) => Bean.List(Room(roomId).Select(p => p.Call));

        /// <summary>Puts the other sides of the user's calls (the given ones and those on hold) into a new conference room: the
        /// first call becomes the user's call to the room, the user's other calls end.</summary>
        public void conference(List callIds, string phoneId)
        {
            var legs = Enumerable.Range(0, callIds.size()).Select(i => OwnLeg((string)callIds.get(i)))
                .Concat(_state.LegsOf(User).Where(l => l.Call.getState() == CallState.PARKED)).Distinct().ToList();
            var roomId = _state.NextId("room");
            Rooms[roomId] = new List<(ConferenceCall, Leg)>();
            Join(roomId, legs[0], true);
            foreach (var leg in legs)
            {
                var peer = leg.Peer;
                if (leg != legs[0])
                {
                    leg.Peer = null;
                    _state.End(leg);
                }

                if (peer != null)
                {
                    Join(roomId, peer, false);
                }
            }
        }

        public void callNumberToConference(string roomId, string number)
        {
            var leg = _state.PlaceCall(User, number);
            Join(roomId, leg, false);
        }

        /// <summary>The user's calls to the room that left it come back.</summary>
        public void joinToConference(string roomId, string phoneId) =>
            Room(roomId).Where(p => p.Leg.Owner == User).ToList().ForEach(p => SetParticipantState(roomId, p, CallState.CONFERENCE_ACTIVE));

        public void transferToConference(string roomId, string callId) => Join(roomId, OwnLeg(callId).Peer ?? OwnLeg(callId), false);

        /// <summary>The user's calls leave the room for now: the conference goes on without them.</summary>
        public void leaveConference(string roomId) =>
            Room(roomId).Where(p => p.Leg.Owner == User).ToList().ForEach(p => SetParticipantState(roomId, p, CallState.CONFERENCE_INACTIVE));

        public void quitConference(string roomId) => Room(roomId).ToList().ForEach(p => Leave(roomId, p));

        public void listenToConference(string callId, bool listen) => UpdateParticipant(callId, c => c.setListening(java.lang.Boolean.valueOf(listen)));

        public void muteToConference(string callId, bool mute) => UpdateParticipant(callId, c => c.setMuted(java.lang.Boolean.valueOf(mute)));

        public void wantToTalkToConference(string callId) => UpdateParticipant(callId, c => c.setWantToSpeak(java.lang.Integer.valueOf(1)));

        public void allCanSpeakInRoom(string roomId) => Room(roomId).ForEach(p => UpdateParticipant(p.Call.getId(), c => c.setMuted(java.lang.Boolean.FALSE)));

        public void allHearInRoom(string roomId) => Room(roomId).ForEach(p => UpdateParticipant(p.Call.getId(), c => c.setListening(java.lang.Boolean.TRUE)));

        public void onlyOneCanSpeakInRoom(string callId)
        {
            var roomId = Rooms.First(r => r.Value.Any(p => p.Call.getId() == callId)).Key;
            Room(roomId).ForEach(p => UpdateParticipant(p.Call.getId(), c => c.setMuted(java.lang.Boolean.valueOf(c.getId() != callId))));
        }

        private Leg OwnLeg(string callId)
        {
            var leg = _state.Leg(callId);
            return leg.Owner == User ? leg : throw PbxState.NotFound("call", callId);
        }

        private void UpdateCallListEntry(string id, System.Action<CallListEntry> update)
        {
            var entry = User.CallList.FirstOrDefault(e => e.getId() == id) ?? throw PbxState.NotFound("call list entry", id);
            update(entry);
            _state.Raise<UciCallListEvents>(User, nameof(UciCallListEvents.updatedCallListEntry), entry);
        }

        private List<(ConferenceCall Call, Leg Leg)> Room(string roomId) =>
            Rooms.TryGetValue(roomId ?? string.Empty, out var room) ? room : throw PbxState.NotFound("conference room", roomId);

        private void Join(string roomId, Leg leg, bool admin)
        {
            var call = new ConferenceCall();
            call.setId(leg.Call.getId());
            call.setRoomId(roomId);
            call.setAdmin(java.lang.Boolean.valueOf(admin));
            call.setNumber(leg.Owner.Data.Number);
            call.setName(leg.Owner.Data.Name);
            call.setJabberId(leg.Owner.JabberId);
            call.setState(CallState.CONFERENCE_ACTIVE);
            Room(roomId).Add((call, leg));
            leg.Call.setConferenceRoomId(roomId);
            leg.Call.setConferenceAdmin(admin);
            _state.SetState(leg, CallState.CONFERENCE_ACTIVE);
            RaiseRoom(roomId, call);
        }

        private void Leave(string roomId, (ConferenceCall Call, Leg Leg) participant)
        {
            Room(roomId).Remove(participant);
            participant.Call.setState(CallState.HANGUP);
            RaiseRoom(roomId, participant.Call);
            participant.Leg.Peer = null;
            if (_state.Legs.Contains(participant.Leg))
            {
                _state.End(participant.Leg);
            }

            if (Room(roomId).Count == 0)
            {
                Rooms.Remove(roomId);
            }
        }

        private void SetParticipantState(string roomId, (ConferenceCall Call, Leg Leg) participant, CallState state)
        {
            participant.Call.setState(state);
            _state.SetState(participant.Leg, state);
            RaiseRoom(roomId, participant.Call);
        }

        private void UpdateParticipant(string callId, System.Action<ConferenceCall> update)
        {
            var (roomId, participant) = Rooms.SelectMany(r => r.Value.Select(p => (r.Key, p))).FirstOrDefault(x => x.p.Call.getId() == callId);
            if (roomId is null)
            {
                throw PbxState.NotFound("conference call", callId);
            }

            update(participant.Call);
            RaiseRoom(roomId, participant.Call);
        }

        private void RaiseRoom(string roomId, ConferenceCall call)
        {
            foreach (var user in Rooms.GetValueOrDefault(roomId, new()).Select(p => p.Leg.Owner).Append(_state.Legs.FirstOrDefault(l => l.Call.getId() == call.getId())?.Owner).Where(u => u != null).Distinct())
            {
                _state.Raise<UciConferenceCallEvents>(user, nameof(UciConferenceCallEvents.receiveConferenceCallState), call);
            }
        }

        private static bool Contains(List ids, string id) => Enumerable.Range(0, ids.size()).Any(i => (string)ids.get(i) == id);

        private static ListResult Page<T>(IEnumerable<T> entries, System.Func<T, long> time, long startTime, long endTime,
            OrderDirection orderDirection, int startOffset, int count)
        {
            var selected = entries.Where(e => (startTime <= 0 || time(e) >= startTime) && (endTime <= 0 || time(e) <= endTime));
            selected = orderDirection == OrderDirection.ASCENDING ? selected.OrderBy(time) : selected.OrderByDescending(time);
            var result = new ListResult();
            result.setEntries(Bean.List(selected.Skip(startOffset).Take(count > 0 ? count : int.MaxValue)));
            return result;
        }
    }
}
