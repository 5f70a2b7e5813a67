// Stand-in for the vendor's UCI client library (IKVM-converted Java): the queue beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class QueueSetting
    {
        private int id;
        private int accountId;
        private string name;
        private int maxWaitingTime;
        private int size;

        public int getId() => id;
        public void setId(int value) => id = value;
        public int getAccountId() => accountId;
        public void setAccountId(int value) => accountId = value;
        public string getName() => name;
        public void setName(string value) => name = value;
        public int getMaxWaitingTime() => maxWaitingTime;
        public void setMaxWaitingTime(int value) => maxWaitingTime = value;
        public int getSize() => size;
        public void setSize(int value) => size = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class QueueAgentState : UserState
    {
        private int queueAccountId;
        private string name;
        private bool loggedIn;

        public int getQueueAccountId() => queueAccountId;
        public void setQueueAccountId(int value) => queueAccountId = value;
        public string getName() => name;
        public void setName(string value) => name = value;
        public bool isLoggedIn() => loggedIn;
        public void setLoggedIn(bool value) => loggedIn = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class UciQueueCall
    {
        private string callId;
        private Integer queueAccountId;
        private string callerName;
        private string callerNumber;
        private long incommingTime;
        private long connectedTime;
        private QueueCallState state;
        private List agents = new LinkedList();

        public string getCallId() => callId;
        public void setCallId(string value) => callId = value;
        public Integer getQueueAccountId() => queueAccountId;
        public void setQueueAccountId(Integer value) => queueAccountId = value;
        public string getCallerName() => callerName;
        public void setCallerName(string value) => callerName = value;
        public string getCallerNumber() => callerNumber;
        public void setCallerNumber(string value) => callerNumber = value;
        public long getIncommingTime() => incommingTime;
        public void setIncommingTime(long value) => incommingTime = value;
        public long getConnectedTime() => connectedTime;
        public void setConnectedTime(long value) => connectedTime = value;
        public QueueCallState getState() => state;
        public void setState(QueueCallState value) => state = value;
        public List getAgents() => agents;
        public void setAgents(List value) => agents = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class QueueStatistics
    {
        private int id;
        private int accountId;
        private int freeAgents;
        private int missedCalls;
        private int totalCalls;
        private int unansweredCalls;
        private int averageWaitingTime;
        private int callersInQueue;

        public int getId() => id;
        public void setId(int value) => id = value;
        public int getAccountId() => accountId;
        public void setAccountId(int value) => accountId = value;
        public int getFreeAgents() => freeAgents;
        public void setFreeAgents(int value) => freeAgents = value;
        public int getMissedCalls() => missedCalls;
        public void setMissedCalls(int value) => missedCalls = value;
        public int getTotalCalls() => totalCalls;
        public void setTotalCalls(int value) => totalCalls = value;
        public int getUnansweredCalls() => unansweredCalls;
        public void setUnansweredCalls(int value) => unansweredCalls = value;
        public int getAverageWaitingTime() => averageWaitingTime;
        public void setAverageWaitingTime(int value) => averageWaitingTime = value;
        public int getCallersInQueue() => callersInQueue;
        public void setCallersInQueue(int value) => callersInQueue = value;
    }
}
