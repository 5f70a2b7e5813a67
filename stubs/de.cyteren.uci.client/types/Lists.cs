// Stand-in for the vendor's UCI client library (IKVM-converted Java): the call, voicemail and monitor list beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class ListResult
    {
        private List entries = new LinkedList();

        public List getEntries() => entries;
        public void setEntries(List value) => entries = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class CallListEntry
    {
        private string id;
        private string groupId;
        private bool groupCall;
        private string answeredBy;
        private string comment;
        private string commentAuthor;
        private long commentModified;
        private bool calledBack;
        private string calledBackAuthor;
        private long calledBackModified;
        private string voicemailId;
        private CallResult result;
        private CallDirection direction;
        private string callDescription;
        private string calledNumber;
        private string callerNumber;
        private string callerJabberId;
        private string callPartnerAccountId;
        private long startTime;
        private int duration;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getGroupId() => groupId;
        public void setGroupId(string value) => groupId = value;
        public bool isGroupCall() => groupCall;
        public void setGroupCall(bool value) => groupCall = value;
        public string getAnsweredBy() => answeredBy;
        public void setAnsweredBy(string value) => answeredBy = value;
        public string getComment() => comment;
        public void setComment(string value) => comment = value;
        public string getCommentAuthor() => commentAuthor;
        public void setCommentAuthor(string value) => commentAuthor = value;
        public long getCommentModified() => commentModified;
        public void setCommentModified(long value) => commentModified = value;
        public bool isCalledBack() => calledBack;
        public void setCalledBack(bool value) => calledBack = value;
        public string getCalledBackAuthor() => calledBackAuthor;
        public void setCalledBackAuthor(string value) => calledBackAuthor = value;
        public long getCalledBackModified() => calledBackModified;
        public void setCalledBackModified(long value) => calledBackModified = value;
        public string getVoicemailId() => voicemailId;
        public void setVoicemailId(string value) => voicemailId = value;
        public CallResult getResult() => result;
        public void setResult(CallResult value) => result = value;
        public CallDirection getDirection() => direction;
        public void setDirection(CallDirection value) => direction = value;
        public string getCallDescription() => callDescription;
        public void setCallDescription(string value) => callDescription = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
        public string getCallerJabberId() => callerJabberId;
        public void setCallerJabberId(string value) => callerJabberId = value;
        public string getCallPartnerAccountId() => callPartnerAccountId;
        public void setCallPartnerAccountId(string value) => callPartnerAccountId = value;
        public long getStartTime() => startTime;
        public void setStartTime(long value) => startTime = value;
        public int getDuration() => duration;
        public void setDuration(int value) => duration = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class VoicemailListEntry
    {
        private string id;
        private string cdrId;
        private string groupId;
        private bool groupCall;
        private string mailboxId;
        private string mailboxName;
        private VoicemailFolder folder;
        private string callDescription;
        private string callerNumber;
        private string calledNumber;
        private string callerJabberId;
        private string callPartnerAccountId;
        private long startTime;
        private int duration;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getCdrId() => cdrId;
        public void setCdrId(string value) => cdrId = value;
        public string getGroupId() => groupId;
        public void setGroupId(string value) => groupId = value;
        public bool isGroupCall() => groupCall;
        public void setGroupCall(bool value) => groupCall = value;
        public string getMailboxId() => mailboxId;
        public void setMailboxId(string value) => mailboxId = value;
        public string getMailboxName() => mailboxName;
        public void setMailboxName(string value) => mailboxName = value;
        public VoicemailFolder getFolder() => folder;
        public void setFolder(VoicemailFolder value) => folder = value;
        public string getCallDescription() => callDescription;
        public void setCallDescription(string value) => callDescription = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCallerJabberId() => callerJabberId;
        public void setCallerJabberId(string value) => callerJabberId = value;
        public string getCallPartnerAccountId() => callPartnerAccountId;
        public void setCallPartnerAccountId(string value) => callPartnerAccountId = value;
        public long getStartTime() => startTime;
        public void setStartTime(long value) => startTime = value;
        public int getDuration() => duration;
        public void setDuration(int value) => duration = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class VoicemailListEntryMovedData
    {
        private VoicemailListEntry voicemailListEntry;

        public VoicemailListEntry getVoicemailListEntry() => voicemailListEntry;
        public void setVoicemailListEntry(VoicemailListEntry value) => voicemailListEntry = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class MonitorListEntry
    {
        private string id;
        private string cdrId;
        private string callercallerid;
        private string calledcallerid;
        private string callbacknumber;
        private long monitortimestart;
        private long monitortimeend;
        private long duration;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getCdrId() => cdrId;
        public void setCdrId(string value) => cdrId = value;
        public string getCallercallerid() => callercallerid;
        public void setCallercallerid(string value) => callercallerid = value;
        public string getCalledcallerid() => calledcallerid;
        public void setCalledcallerid(string value) => calledcallerid = value;
        public string getCallbacknumber() => callbacknumber;
        public void setCallbacknumber(string value) => callbacknumber = value;
        public long getMonitortimestart() => monitortimestart;
        public void setMonitortimestart(long value) => monitortimestart = value;
        public long getMonitortimeend() => monitortimeend;
        public void setMonitortimeend(long value) => monitortimeend = value;
        public long getDuration() => duration;
        public void setDuration(long value) => duration = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class Mailbox
    {
        private string id;
        private string name;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getName() => name;
        public void setName(string value) => name = value;
    }
}
