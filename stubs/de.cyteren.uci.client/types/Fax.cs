// Stand-in for the vendor's UCI client library (IKVM-converted Java): the fax and fax list beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class Fax
    {
        private string id;
        private FaxState state;
        private int sentPages;
        private int totalPages;
        private string calledNumber;
        private long timestamp;

        public string getId() => id;
        public void setId(string value) => id = value;
        public FaxState getState() => state;
        public void setState(FaxState value) => state = value;
        public int getSentPages() => sentPages;
        public void setSentPages(int value) => sentPages = value;
        public int getTotalPages() => totalPages;
        public void setTotalPages(int value) => totalPages = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public long getTimestamp() => timestamp;
        public void setTimestamp(long value) => timestamp = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class FaxListEntry
    {
        private string id;
        private string groupId;
        private bool groupFax;
        private FaxFolder folder;
        private string callDescription;
        private string calledNumber;
        private string callerNumber;
        private string callPartnerAccountId;
        private bool incomingFax;
        private long receptionTime;
        private bool partial;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getGroupId() => groupId;
        public void setGroupId(string value) => groupId = value;
        public bool isGroupFax() => groupFax;
        public void setGroupFax(bool value) => groupFax = value;
        public FaxFolder getFolder() => folder;
        public void setFolder(FaxFolder value) => folder = value;
        public string getCallDescription() => callDescription;
        public void setCallDescription(string value) => callDescription = value;
        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
        public string getCallPartnerAccountId() => callPartnerAccountId;
        public void setCallPartnerAccountId(string value) => callPartnerAccountId = value;
        public bool isIncomingFax() => incomingFax;
        public void setIncomingFax(bool value) => incomingFax = value;
        public long getReceptionTime() => receptionTime;
        public void setReceptionTime(long value) => receptionTime = value;
        public bool isPartial() => partial;
        public void setPartial(bool value) => partial = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class FaxListEntryMovedData
    {
        private FaxListEntry faxListEntry;

        public FaxListEntry getFaxListEntry() => faxListEntry;
        public void setFaxListEntry(FaxListEntry value) => faxListEntry = value;
    }
}
