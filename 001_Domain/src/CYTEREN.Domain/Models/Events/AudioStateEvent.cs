namespace CYTEREN.Domain.Models.Events
{
    /// <summary>
    /// Audio state for one SIP call. All values are fixed at construction, so one receiver cannot
    /// change what the others see.
    /// </summary>
    public class AudioStateEvent : EventBase
    {
        public override EventType EventType => EventType.AudioStateEvent;

        public override EventTypeFilter EventFilter => EventTypeFilter.AudioEvents;

        public PhoneAudioState PhoneAudioState { get; }

        public bool IsInternalCall { get; }

        /// <summary>
        /// The SIP pjCallId is associated with this audio state.
        /// </summary>
        public int PjCallId { get; }

        /// <summary>
        /// Peer number is needed by the <see cref="SolvaRia.Headsets.Headsets.HeadsetAction.AnswerCall"/> headset action to answer the correct call. 
        /// </summary>
        public string PeerNumber { get; }

        /// <summary>
        /// Peer name is needed by the <see cref="SolvaRia.Headsets.Headsets.HeadsetAction.AnswerCall"/> headset action to answer the correct call. 
        /// </summary>
        public string PeerName { get; }

        /// <summary>
        /// Only the domain layer can create these. Peer number and name are stored as given, null
        /// included.
        /// </summary>
        internal AudioStateEvent(PhoneAudioState phoneAudioState, bool isInternalCall, int pjCallId, string peerNumber, string peerName)
        {
            PhoneAudioState = phoneAudioState;
            IsInternalCall = isInternalCall;
            PjCallId = pjCallId;
            PeerNumber = peerNumber;
            PeerName = peerName;
        }
    }
}
