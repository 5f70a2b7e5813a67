// Stand-in for the vendor's UCI client library (IKVM-converted Java): the call beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class Call
    {
        private string id;
        private CallState state;
        private Boolean caller = Boolean.FALSE;
        private string calledNumber;
        private string calledName;
        private string callerNumber;
        private string callerName;
        private string avatarHash;
        private string jabberId;
        private string forwarderCallerIdNumber;
        private string forwarderCallerIdName;
        private ForwardType forwardType = ForwardType.NONE;
        private long duration;
        private string conferenceRoomId;
        private bool conferenceAdmin;
        private bool consultationCall;
        private string referenceOfConsultation;
        private Boolean recorder = Boolean.FALSE;
        private bool internalCall;
        private List sipCallIds = new LinkedList();
        private List channelNames = new LinkedList();
        private List peerNames = new LinkedList();
        private string doorlineDtmfCode;
        private string doorlineCamUrl;

        public string getId() => id;
        public void setId(string value) => id = value;
        public CallState getState() => state;
        public void setState(CallState value) => state = value;
        public Boolean isCaller() => caller;
        public void setCaller(Boolean value) => caller = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCalledName() => calledName;
        public void setCalledName(string value) => calledName = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
        public string getCallerName() => callerName;
        public void setCallerName(string value) => callerName = value;
        public string getAvatarHash() => avatarHash;
        public void setAvatarHash(string value) => avatarHash = value;
        public string getJabberId() => jabberId;
        public void setJabberId(string value) => jabberId = value;
        public string getForwarderCallerIdNumber() => forwarderCallerIdNumber;
        public void setForwarderCallerIdNumber(string value) => forwarderCallerIdNumber = value;
        public string getForwarderCallerIdName() => forwarderCallerIdName;
        public void setForwarderCallerIdName(string value) => forwarderCallerIdName = value;
        public ForwardType getForwardType() => forwardType;
        public void setForwardType(ForwardType value) => forwardType = value;
        public long getDuration() => duration;
        public void setDuration(long value) => duration = value;
        public string getConferenceRoomId() => conferenceRoomId;
        public void setConferenceRoomId(string value) => conferenceRoomId = value;
        public bool isConferenceAdmin() => conferenceAdmin;
        public void setConferenceAdmin(bool value) => conferenceAdmin = value;
        public bool isConsultationCall() => consultationCall;
        public void setConsultationCall(bool value) => consultationCall = value;
        public string getReferenceOfConsultation() => referenceOfConsultation;
        public void setReferenceOfConsultation(string value) => referenceOfConsultation = value;
        public Boolean isRecorder() => recorder;
        public void setRecorder(Boolean value) => recorder = value;
        public bool isInternalCall() => internalCall;
        public void setInternalCall(bool value) => internalCall = value;
        public List getSipCallIds() => sipCallIds;
        public void setSipCallIds(List value) => sipCallIds = value;
        public List getChannelNames() => channelNames;
        public void setChannelNames(List value) => channelNames = value;
        public List getPeerNames() => peerNames;
        public void setPeerNames(List value) => peerNames = value;
        public string getDoorlineDtmfCode() => doorlineDtmfCode;
        public void setDoorlineDtmfCode(string value) => doorlineDtmfCode = value;
        public string getDoorlineCamUrl() => doorlineCamUrl;
        public void setDoorlineCamUrl(string value) => doorlineCamUrl = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class CallIdChanges
    {
    }

    [JsonObject(MemberSerialization.Fields)]
    public class AcceptCallRequest
    {
    }

    [JsonObject(MemberSerialization.Fields)]
    public class MessageWaitingIndicationInfo
    {
        private string messageWatingIndication;
        private string newMessagesCount;
        private string voiceMailBoxId;
        private string voiceMailBoxName;

        public string getMessageWatingIndication() => messageWatingIndication;
        public void setMessageWatingIndication(string value) => messageWatingIndication = value;
        public string getNewMessagesCount() => newMessagesCount;
        public void setNewMessagesCount(string value) => newMessagesCount = value;
        public string getVoiceMailBoxId() => voiceMailBoxId;
        public void setVoiceMailBoxId(string value) => voiceMailBoxId = value;
        public string getVoiceMailBoxName() => voiceMailBoxName;
        public void setVoiceMailBoxName(string value) => voiceMailBoxName = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class CallInfo
    {
        private string description;
        private int duration;
        private string number;
        private CallInfoState state;

        public string getDescription() => description;
        public void setDescription(string value) => description = value;
        public int getDuration() => duration;
        public void setDuration(int value) => duration = value;
        public string getNumber() => number;
        public void setNumber(string value) => number = value;
        public CallInfoState getState() => state;
        public void setState(CallInfoState value) => state = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class CcbsCall
    {
        private string id;
        private CcbsCallState ccbsCallState;
        private string calledNumber;
        private string callerNumber;

        public string getId() => id;
        public void setId(string value) => id = value;
        public CcbsCallState getCcbsCallState() => ccbsCallState;
        public void setCcbsCallState(CcbsCallState value) => ccbsCallState = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class ConferenceCall
    {
        private string id;
        private string roomId;
        private CallState state;
        private Boolean admin = Boolean.FALSE;
        private string number;
        private string name;
        private string avatarHash;
        private string jabberId;
        private Boolean muted = Boolean.FALSE;
        private Boolean listening = Boolean.TRUE;
        private Boolean talking = Boolean.FALSE;
        private Integer wantToSpeak = Integer.valueOf(0);

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getRoomId() => roomId;
        public void setRoomId(string value) => roomId = value;
        public CallState getState() => state;
        public void setState(CallState value) => state = value;
        public Boolean isAdmin() => admin;
        public void setAdmin(Boolean value) => admin = value;
        public string getNumber() => number;
        public void setNumber(string value) => number = value;
        public string getName() => name;
        public void setName(string value) => name = value;
        public string getAvatarHash() => avatarHash;
        public void setAvatarHash(string value) => avatarHash = value;
        public string getJabberId() => jabberId;
        public void setJabberId(string value) => jabberId = value;
        public Boolean isMuted() => muted;
        public void setMuted(Boolean value) => muted = value;
        public Boolean isListening() => listening;
        public void setListening(Boolean value) => listening = value;
        public Boolean isTalking() => talking;
        public void setTalking(Boolean value) => talking = value;
        public Integer getWantToSpeak() => wantToSpeak;
        public void setWantToSpeak(Integer value) => wantToSpeak = value;
    }
}
