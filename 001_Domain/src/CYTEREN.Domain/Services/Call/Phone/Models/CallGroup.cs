using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Calls;

namespace CYTEREN.Domain.Services.Call.Phone.Models
{
    /// <summary>
    /// A CallGroup bundles all observable properties from the UCI and internal SIP perspective.
    /// One CallGroup is created for each new call from/to a new number.
    /// Any UCI call objects that arrive on UCI level are assigned to an existing Call.
    /// </summary>
    public partial class CallGroup
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CallGroup"/> class from a UCI call object
		/// </summary>
		public CallGroup(de.cyteren.integration.uci.java.v30.types.Call call, string requestedCallParticipantId = "")
		{
			// Each group gets a fresh random ID. The direction is fixed by the first UCI call and
			// never changes.
			CallGroupId = Guid.NewGuid().ToString();
			Logger.Debug(CallGroupId);
			IsOutbound = call.isCaller().booleanValue();
			Logger.Debug($"{IsOutbound}");
			UpdateFromUciCall(call, requestedCallParticipantId);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CallGroup"/> class from a UCI conference call object
		/// </summary>
		public CallGroup(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
		{
			// A group created from a conference call always counts as inbound, since IsOutbound is
			// never set here.
			CallGroupId = Guid.NewGuid().ToString();
			Logger.Debug(CallGroupId);
			UpdateFromConferenceCall(conferenceCall);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has at least one participant.
		/// </summary>
		public bool HasParticipants => _callParticipantSourceList.Count > 0;

		internal HashSet<string> UciCallIds => _uciCallIds;

		internal HashSet<string> SipCallIds => _sipCallIds;

		internal HashSet<string> CallParticipantIds => _callParticipantIds;

		private SipCall _localSipCall;
		/// <summary>
		/// Starts true so that a new group is included in the next dump.
		/// </summary>
		private bool ChangedSinceLastDump { get; set; } = true;

		internal string LocalSipCallId => _localSipCall?.SipCallId ?? string.Empty;

		internal SipCall.SipCallState SipCallState => _localSipCall?.CallState ?? SipCall.SipCallState.None;

		internal string ConferenceRoomId { get; private set; }

		internal bool IsCallbackOnBusyPossible => false;

		public IObservable<CallParticipant> PrimaryCallParticipantChanged => _primaryCallParticipantChanged.AsObservable();

		public IObservable<UciCallState> UciCallStateChanged => _uciCallStateChanged.AsObservable();

		public IObservable<bool> IsConferenceAdminChanged => _isConferenceAdminChanged.AsObservable();

		public IObservable<bool> IsTransferToConferencePossibleChanged => _isTransferToConferencePossibleChanged.AsObservable();

		public IObservable<DateTime> ConnectedTimestampChanged => _connectedTimestampChanged.AsObservable();

		public IObservable<bool> IsMonitoringCallChanged => _isMonitoringCallChanged.AsObservable();

		public string CallGroupId { get; }

		public UciCallState UciCallState { get; private set; } = UciCallState.CallStateNone;

        public bool IsConferenceAdmin { get; private set; }

        public bool IsTransferToConferencePossible { get; private set; }

        public bool IsMonitoringCall { get; set; }

		public bool IsInternalCall { get; private set; }

		public bool IsOutbound { get; }

		public bool IsAnswerCallPossible { get; private set; }

		public bool IsConsultationCall { get; private set; }

		public DateTime ConnectedTimestamp { get; set; } = DateTime.Now;

		public CallParticipant PrimaryCallParticipant { get; private set; }

		/// <summary>
		/// -1 while no local SIP call is attached.
		/// </summary>
		internal int PjCallId => _localSipCall?.PjCallId ?? -1;

        internal string PeerNumber { get; private set; }

        internal string PeerName { get; private set; }

        private readonly HashSet<string> _uciCallIds = new HashSet<string>();

		private readonly HashSet<string> _sipCallIds = new HashSet<string>();

		private readonly HashSet<string> _callParticipantIds = new HashSet<string>();

		private readonly ISourceList<CallParticipant> _callParticipantSourceList = new SourceList<CallParticipant>();
		
		private readonly ISourceList<CallParticipant> _callConferenceParticipantSourceList = new SourceList<CallParticipant>();

		/// <summary>
		/// Each subject replays only its latest value. The setters below emit only on a real
		/// change, so a property that never leaves its default (for example IsConferenceAdmin
		/// false) replays nothing to subscribers.
		/// </summary>
		private readonly ISubject<CallParticipant> _primaryCallParticipantChanged = new ReplaySubject<CallParticipant>(1);
		private readonly ISubject<UciCallState> _uciCallStateChanged = new ReplaySubject<UciCallState>(1);
		private readonly ISubject<bool> _isConferenceAdminChanged = new ReplaySubject<bool>(1);
		private readonly ISubject<bool> _isTransferToConferencePossibleChanged = new ReplaySubject<bool>(1);
		private readonly ISubject<DateTime> _connectedTimestampChanged = new ReplaySubject<DateTime>(1);
		private readonly ISubject<bool> _isMonitoringCallChanged = new ReplaySubject<bool>(1);
		private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

		internal void UpdateFromUciCall(de.cyteren.integration.uci.java.v30.types.Call call, string requestedCallParticipantId = "")
		{
			Logger.Debug($"Update call group {CallGroupId} from UCI call {call.getId()}");


			var callParticipant = _callParticipantSourceList.Items.FirstOrDefault(cp => cp.UciCallId == call.getId());
			if(callParticipant != null)
			{
				callParticipant.UpdateFromUciCall(call);
				// The other leg of a consultation is recorded in UciCallIds as well.
				if (callParticipant.IsConsultationCall && !string.IsNullOrEmpty(callParticipant.ConsultationCallReference))
				{
					_uciCallIds.Add(callParticipant.ConsultationCallReference);
				}
				RemoveParticipantWhenObsolete(callParticipant);
			}
			// a call that has been ended already and is not known yet is not added
			else if (call.getState() != de.cyteren.integration.uci.java.v30.values.CallState.HANGUP)
			{
				callParticipant = new CallParticipant(call, requestedCallParticipantId);
				AddCallParticipant(callParticipant);
			}

			// References are checked before the combined state is rebuilt, because the group's
			// IsConsultationCall depends on them.
			ValidateConsultationCallReferences();

			UpdateCombinedPropertiesFromParticipants();
		}

		internal void UpdateFromConferenceCall(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
		{
			Logger.Debug($"Update call group {CallGroupId} from UCI call {conferenceCall.getId()}");


			var callParticipant = _callParticipantSourceList.Items.FirstOrDefault(cp => cp.UciCallId == conferenceCall.getId());
			if (callParticipant != null)
			{
				callParticipant.UpdateFromConferenceCall(conferenceCall);
				// The own conference call is never removed here, even after hangup.
				if (!callParticipant.IsOwnConferenceCall)
				{
					RemoveParticipantWhenObsolete(callParticipant);
				}
			}
			// a call that has been ended already and is not known yet is not added
			else if (conferenceCall.getState() != de.cyteren.integration.uci.java.v30.values.CallState.HANGUP)
			{
				callParticipant = new CallParticipant(conferenceCall);
				AddCallParticipant(callParticipant);
			}

			UpdateCombinedPropertiesFromParticipants();
		}
		
		internal void UpdateFromCcbsCall(de.cyteren.integration.uci.java.v30.types.CcbsCall ccbsCall)
		{
			Logger.Debug($"Update call group {CallGroupId} from CCBS call {ccbsCall.getId()}");

			var callParticipant = _callParticipantSourceList.Items.FirstOrDefault(cp => cp.UciCallId == ccbsCall.getId());
			// CCBS data only updates participants that already exist; unknown calls are ignored
			// without rebuilding the combined state.
			if (callParticipant == null)
			{
				return;
			}

			callParticipant.UpdateFromCcbsCall(ccbsCall);
			RemoveParticipantWhenObsolete(callParticipant);

			UpdateCombinedPropertiesFromParticipants();
		}
		internal void UpdateFromSipCall(SipCall sipCall)
		{
			Logger.Debug($"Update call group {CallGroupId} from SIP call {sipCall.SipCallId}");

			// A match needs either one of the participant's SIP call IDs or, when the SIP call
			// carries one, the same UCI call ID. The SIP call is kept even if no participant
			// matches.
			var callParticipant = _callParticipantSourceList.Items.FirstOrDefault(cg => cg.SipCallIdsFromUciCall.Contains(sipCall.SipCallId) || (!string.IsNullOrEmpty(sipCall.UciCallId) && cg.UciCallId == sipCall.UciCallId));

			// LOCAL SIP CALL needs to be set AFTER checking it against caller participants. Otherwise it will be found as a match.
			_localSipCall =  sipCall;

			if (callParticipant != null)
			{
				callParticipant.UpdateFromSipCall(sipCall);
			}

			UpdateCombinedPropertiesFromParticipants();
		}

		internal void RemoveSipCallReference()
		{
			Logger.Debug("Call group " + CallGroupId);

			_localSipCall = null;

			foreach (var callParticipant in _callParticipantSourceList.Items)
			{
				callParticipant.RemoveSipCallReference();
			}

			UpdateCombinedPropertiesFromParticipants();
		}

		private void UpdateCombinedPropertiesFromParticipants()
		{
			// Rebuilt from scratch so that IDs of removed participants drop out.
			_sipCallIds.Clear();
			foreach (var callParticipant in _callParticipantSourceList.Items)
			{
				_sipCallIds.UnionWith(callParticipant.SipCallIdsFromUciCall);
			}

			// With no participants only the state changes to Hangup; the other combined values
			// keep their last values.
			if (!_callParticipantSourceList.Items.Any())
			{
				SetUciCallState(UciCallState.CallStateHangup);
				// In most cases the UCI call state HANGUP will remove the corresponding CallGroup from the collection first.
				// This can also be done here to ensure that no CallGroup is left over when anything goes wrong.
				// It needs to be observed for side effects.
                return;
			}

			// The first participant in list order drives most group values. AddCallParticipant
			// never replaces index 0, so the first participant added stays there until it is
			// removed.
			var firstCallParticipant = _callParticipantSourceList.Items.First();
			if (firstCallParticipant == null) return;

			// Determine the participant which is presented for the complete call group
			var primaryParticipant = DeterminePrimaryParticipant(firstCallParticipant);

			SetPrimaryCallParticipant(primaryParticipant);
			SetIsConferenceAdmin(firstCallParticipant.IsConferenceAdmin);
			SetIsMonitoringCall(firstCallParticipant.IsMonitoringCall);
			IsInternalCall = firstCallParticipant.IsInternalCall;
			// Must be set before the state below, because the consult state depends on
			// ConferenceRoomId.
			ConferenceRoomId = firstCallParticipant.ConferenceRoomId;
			IsAnswerCallPossible = firstCallParticipant.IsAnswerCallPossible;
			IsConsultationCall = firstCallParticipant.IsConsultationCall && !string.IsNullOrEmpty(firstCallParticipant.ConsultationCallReference);

			// With one participant, its state and timestamp are used directly.
			if (_callParticipantSourceList.Items.Count() == 1)
			{
				SetUciCallState(firstCallParticipant.UciCallState);
				SetConnectedTimestamp(firstCallParticipant.ConnectedTimestamp);

			}
			else
			{
				// With several, the timestamp comes from the first talking or calling participant,
				// and any consultation leg turns the state into a consult state.
				var participantWithRoomSubscriber = _callParticipantSourceList.Items.FirstOrDefault(cp => (cp.UciCallState == UciCallState.CallStateTalking || cp.UciCallState == UciCallState.CallStateCalling));
				var anyParticipantIsConsultationCall = _callParticipantSourceList.Items.FirstOrDefault(cp => cp.IsConsultationCall) != null;
				SetUciCallState(anyParticipantIsConsultationCall ? GetUciCallStateOnConsultScenario() : firstCallParticipant.UciCallState);
				SetConnectedTimestamp(participantWithRoomSubscriber?.ConnectedTimestamp ?? firstCallParticipant.ConnectedTimestamp);
			}
			
			// Reads the admin flag and the state set above, so this must stay after them. Example:
			// admin with ConferenceActive gives true; admin while Talking gives false.
			var conferenceTransferAvailable = IsConferenceAdmin && (UciCallState == UciCallState.CallStateConferenceActive || UciCallState == UciCallState.CallStateConferenceInactive);
			SetIsTransferToConferencePossible(conferenceTransferAvailable);
			
			PeerNumber = firstCallParticipant.PeerNumber;
			PeerName = firstCallParticipant.PeerName;
		}

		/// <summary>
		/// Makes consultation references mutual: if A refers to B and B has no reference, B gets
		/// A's UCI call ID. Missing or conflicting references are only logged, never changed.
		/// </summary>
		private void ValidateConsultationCallReferences()
		{
			foreach (var callParticipant in _callParticipantSourceList.Items)
			{
				// find every participant that has a consultation reference set
				if (string.IsNullOrEmpty(callParticipant.ConsultationCallReference))
				{
					continue;
				}

				var referencedParticipant = _callParticipantSourceList.Items.FirstOrDefault(x => x.UciCallId == callParticipant.ConsultationCallReference);

				if (referencedParticipant == null)
				{
					Logger.Warn("Found no referenced participant with UCI call " + callParticipant.UciCallId);
					continue;
				}

				if (string.IsNullOrEmpty(referencedParticipant.ConsultationCallReference))
				{
					Logger.Info("Assign consultation call. Particpant " + referencedParticipant.CallParticipantId + " -> UCI call " + callParticipant.UciCallId);
					referencedParticipant.SetConsultationCallReference(callParticipant.UciCallId, true);
				}

				if (referencedParticipant.ConsultationCallReference != callParticipant.UciCallId)
				{
					Logger.Warn("Participant " + callParticipant.CallParticipantId + " is related to UCI call " + callParticipant.ConsultationCallReference);
					Logger.Warn("But th referenced participant " + referencedParticipant.CallParticipantId + " is related to a different UCI call " + referencedParticipant.ConsultationCallReference);
				}
			}
		}

		private CallParticipant DeterminePrimaryParticipant(CallParticipant firstParticipant)
		{
			// Prefers the first participant that is neither parked nor in an inactive conference.
			// Example: [Parked P1, Talking P2] gives P2; if all are parked, P1.
			if (_callParticipantSourceList.Items.Count() <= 1)
			{
				return firstParticipant;
			}

			var alternative = _callParticipantSourceList.Items.FirstOrDefault(x =>
			{
				var state = x.UciCallState;
				return !(state == UciCallState.CallStateParked || state == UciCallState.CallStateConferenceInactive);
			});

			return alternative ?? firstParticipant;
		}

		/// <summary>
		/// A callback on busy, initiated by your own HTTP request, does 
		///		- Create one new Call which is valid for the A-B relation
		///		- Create one new ConferenceCall which is valid for the A-C relation and is not attached
		/// When the CCBS request is done and both A and C have the call, there will be a
		///		- CcbsCall for BOTH A and C using the same UCI Call ID
		///		- CcbsConference using a different ID
		///		- AddToConferenceEntry
		/// 
		/// In this case the CcbsCall and the CcbsConference are supposed to remain in the local participants collection,
		/// until they are replaced by Call and ConferenceCall. At this point they are removed.  
		/// </summary>
		/// <param name="callParticipant"></param>
		private void RemoveParticipantWhenObsolete(CallParticipant callParticipant)
		{
			Logger.Debug("Call group " + CallGroupId + ", " + callParticipant.CallParticipantId + ", " + callParticipant.UciCallState + ", ccbs possible: " + callParticipant.IsCallbackOnBusyPossible + ", is consultation call: " + callParticipant.IsConsultationCall);

			// Check for additional criteria which will lead to a UCI event CallEventNoAutomaticCallback after CCBS processing is completed
			// In that case, the CallParticipant needs to remain at the CallGroup until it's replaced by a send participant.
			if (callParticipant == null || callParticipant.UciCallState != UciCallState.CallStateHangup) return;
			if (callParticipant.IsCallbackOnBusyPossible && !callParticipant.IsConsultationCall) return;
			
			RemoveCallParticipant(callParticipant);

			// It is possible that a zombie consultation call remains behind a completed consultation call
			RemoveZombieConsultationCallReference(callParticipant);
			
			// When the own conference call ends, the whole group is emptied.
			if (!callParticipant.IsOwnConferenceCall)
			{
				return;
			}

			RemoveAllParticipants();
		}
		
		private void RemoveZombieConsultationCallReference(CallParticipant callParticipant)
		{
			// ToArray takes a snapshot of the matches before their references are changed.
			foreach (var leftOverReference in _callParticipantSourceList.Items.Where(x => x.ConsultationCallReference == callParticipant.UciCallId).ToArray())
			{
				leftOverReference.SetConsultationCallReference(string.Empty, true);
			}
		}

		internal CallParticipant GetCallParticipantFromId(string callParticipantId)
		{
			return _callParticipantSourceList.Items.FirstOrDefault(cp => cp.CallParticipantId == callParticipantId);
		}

		internal CallParticipant GetCallParticipantFromState(UciCallState uciCallState)
		{
			return _callParticipantSourceList.Items.FirstOrDefault(cp => cp.UciCallState == uciCallState);
		}



		public IObservable<IChangeSet<CallParticipant>> ConnectParticipants()
		{
			return _callParticipantSourceList.Connect();
		}

		public IObservable<IChangeSet<CallParticipant>> ConnectConferenceParticipants()
		{
			return _callConferenceParticipantSourceList.Connect();
		}

		private void AddCallParticipant(CallParticipant callParticipant)
		{
			Logger.Debug("Call group " + CallGroupId + " add participant " + callParticipant.UciCallId);
			// Index 0 is never replaced: non-conference participants go to index 1 and conference
			// participants go to the end. Example: [A, C1] plus B gives [A, B, C1]; adding C2 then
			// gives [A, B, C1, C2].
			_callParticipantSourceList.Edit(innerList =>
			{
				// conference room subscribers always need to be the last item
				// modelling conference rooms is a bit odd that way
				if (!callParticipant.IsConferenceParticipant && innerList.Any())
				{
					innerList.Insert(1, callParticipant);

					return;
				}

				innerList.Add(callParticipant);
			});
			// This list holds only the other conference participants, never the own conference
			// call.
			_callConferenceParticipantSourceList.Edit(innerList =>
			{
				if (!callParticipant.IsConferenceParticipant)
				{
					return;
				}

				if (callParticipant.IsOwnConferenceCall)
				{
					return;
				}

				innerList.Add(callParticipant);
			});

			_callParticipantIds.Add(callParticipant.CallParticipantId);
			_uciCallIds.Add(callParticipant.UciCallId);
			if (callParticipant.IsConsultationCall && !string.IsNullOrEmpty(callParticipant.ConsultationCallReference))
			{
				_uciCallIds.Add(callParticipant.ConsultationCallReference);
			}
			ChangedSinceLastDump = true;
		}

		private void RemoveCallParticipant(CallParticipant callParticipant)
		{
			Logger.Debug("Call group " + CallGroupId + " remove participant " + callParticipant.CallParticipantId);
			_callParticipantSourceList.Edit(innerList => innerList.Remove(callParticipant));
			_callConferenceParticipantSourceList.Edit(innerList => innerList.Remove(callParticipant));

			_uciCallIds.Remove(callParticipant.UciCallId);
			_callParticipantIds.Remove(callParticipant.CallParticipantId);
			ChangedSinceLastDump = true;
		}

		private void RemoveAllParticipants()
		{
			Logger.Debug("Call group " + CallGroupId + " remove all participants");
			_callParticipantSourceList.Edit(innerList => innerList.Clear());

			_uciCallIds.Clear();
			_callParticipantIds.Clear();
			ChangedSinceLastDump = true;
		}

		/// <summary>
		/// Like the setters below, this emits and marks the group for dumping only on a real
		/// change.
		/// </summary>
		private void SetPrimaryCallParticipant(CallParticipant callParticipant)
		{
			if (callParticipant == PrimaryCallParticipant) return;

			PrimaryCallParticipant = callParticipant;
			_primaryCallParticipantChanged.OnNext(callParticipant);
			ChangedSinceLastDump = true;
		}

		private void SetUciCallState(UciCallState callState)
		{
			if (callState == UciCallState) return;
			UciCallState = callState;
			_uciCallStateChanged.OnNext(callState);
			ChangedSinceLastDump = true;
		}

		private void SetIsConferenceAdmin(bool isConferenceAdmin)
		{
			if (isConferenceAdmin == IsConferenceAdmin) return;

			IsConferenceAdmin = isConferenceAdmin;
			_isConferenceAdminChanged.OnNext(isConferenceAdmin);
			ChangedSinceLastDump = true;
		}

		private void SetIsTransferToConferencePossible(bool isTransferToPossible)
		{
			if (isTransferToPossible == IsTransferToConferencePossible) return;

			IsTransferToConferencePossible = isTransferToPossible;
			_isTransferToConferencePossibleChanged.OnNext(isTransferToPossible);
			ChangedSinceLastDump = true;
		}

		private void SetConnectedTimestamp(DateTime timestamp)
		{
			if (timestamp == ConnectedTimestamp) return;

			ConnectedTimestamp = timestamp;
			_connectedTimestampChanged.OnNext(timestamp);
			ChangedSinceLastDump = true;
		}

		private void SetIsMonitoringCall(bool isMonitoringCall)
        {
			if (isMonitoringCall == IsMonitoringCall)
			{
				return;
			}
			IsMonitoringCall = isMonitoringCall;
			Logger.Trace($"Fire IsMonitoringCallChanged {isMonitoringCall}");
			_isMonitoringCallChanged.OnNext(isMonitoringCall);
			ChangedSinceLastDump = true;
		}

		/// <summary>
		/// Relies on ConferenceRoomId being current; it is set from the first participant just
		/// before this is called.
		/// </summary>
		private UciCallState GetUciCallStateOnConsultScenario()
		{
			if (!string.IsNullOrEmpty(ConferenceRoomId))
			{
				return UciCallState.CallStateConferenceConsult;
			}

			return UciCallState.CallStateConsult;
		}

		internal bool ShouldDumpToLog()
		{
			// A group is dumped when it or any of its participants changed since the last dump.
			if (ChangedSinceLastDump)
			{
				return true;
			}

			return _callParticipantSourceList.Items.Any(callParticipant => callParticipant.ShouldDumpToLog());
		}

		internal void DumpToStringBuilder(StringBuilder builder)
		{
			// Reset first, so the group is not dumped again until something changes.
			ChangedSinceLastDump = false;

			builder.AppendLine("------");
			builder.AppendLine($"Call Group ID:             {CallGroupId}");
			builder.AppendLine($"Combined UCI call state:   {UciCallState}");
			builder.AppendLine($"Connected timestamp:       {ConnectedTimestamp}");
			foreach (var callParticipant in _callParticipantSourceList.Items)
			{
				callParticipant.DumpToStringBuilder(builder);
			}
		}
    }
}
