// Stand-in for the vendor's UCI client library (IKVM-converted Java): the system, redirect and module beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class GlobalLineConfiguration
    {
        private string countryCode;
        private string areaCode;
        private string deposit;
        private string externalPrefix;
        private List serviceNumbers = new LinkedList();
        private List localInternalNumberBlocks = new LinkedList();
        private List federationInternalNumberBlocks = new LinkedList();

        public string getCountryCode() => countryCode;
        public void setCountryCode(string value) => countryCode = value;
        public string getAreaCode() => areaCode;
        public void setAreaCode(string value) => areaCode = value;
        public string getDeposit() => deposit;
        public void setDeposit(string value) => deposit = value;
        public string getExternalPrefix() => externalPrefix;
        public void setExternalPrefix(string value) => externalPrefix = value;
        public List getServiceNumbers() => serviceNumbers;
        public void setServiceNumbers(List value) => serviceNumbers = value;
        public List getLocalInternalNumberBlocks() => localInternalNumberBlocks;
        public void setLocalInternalNumberBlocks(List value) => localInternalNumberBlocks = value;
        public List getFederationInternalNumberBlocks() => federationInternalNumberBlocks;
        public void setFederationInternalNumberBlocks(List value) => federationInternalNumberBlocks = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class InternalNumberBlock
    {
        private string internalNumberRangeStart;
        private string internalNumberRangeEnd;
        private string prefix;

        public string getInternalNumberRangeStart() => internalNumberRangeStart;
        public void setInternalNumberRangeStart(string value) => internalNumberRangeStart = value;
        public string getInternalNumberRangeEnd() => internalNumberRangeEnd;
        public void setInternalNumberRangeEnd(string value) => internalNumberRangeEnd = value;
        public string getPrefix() => prefix;
        public void setPrefix(string value) => prefix = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class WebServerConfiguration
    {
        private bool httpsActive;
        private int httpPort;
        private int httpsPort;

        public bool isHttpsActive() => httpsActive;
        public void setHttpsActive(bool value) => httpsActive = value;
        public int getHttpPort() => httpPort;
        public void setHttpPort(int value) => httpPort = value;
        public int getHttpsPort() => httpsPort;
        public void setHttpsPort(int value) => httpsPort = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class RedirectSetting
    {
        private string calledNumber;
        private string calledNumberId;
        private string groupId;
        private RedirectSettingType type;
        private bool groupRedirect;
        private List mailboxes = new LinkedList();
        private string destination;
        private RedirectSettingDestinationType destinationType;
        private string lastDestinationNumber;
        private string lastDestinationMailbox;
        private int timeout;
        private bool enabled;

        public string getCalledNumber() => calledNumber;
        public void setCalledNumber(string value) => calledNumber = value;
        public string getCalledNumberId() => calledNumberId;
        public void setCalledNumberId(string value) => calledNumberId = value;
        public string getGroupId() => groupId;
        public void setGroupId(string value) => groupId = value;
        public RedirectSettingType getType() => type;
        public void setType(RedirectSettingType value) => type = value;
        public bool isGroupRedirect() => groupRedirect;
        public void setGroupRedirect(bool value) => groupRedirect = value;
        public List getMailboxes() => mailboxes;
        public void setMailboxes(List value) => mailboxes = value;
        public string getDestination() => destination;
        public void setDestination(string value) => destination = value;
        public RedirectSettingDestinationType getDestinationType() => destinationType;
        public void setDestinationType(RedirectSettingDestinationType value) => destinationType = value;
        public string getLastDestinationNumber() => lastDestinationNumber;
        public void setLastDestinationNumber(string value) => lastDestinationNumber = value;
        public string getLastDestinationMailbox() => lastDestinationMailbox;
        public void setLastDestinationMailbox(string value) => lastDestinationMailbox = value;
        public int getTimeout() => timeout;
        public void setTimeout(int value) => timeout = value;
        public bool isEnabled() => enabled;
        public void setEnabled(bool value) => enabled = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class ModuleInstance
    {
        private string instanceUUID;
        private string instanceName;
        private Boolean active = Boolean.FALSE;

        public string getInstanceUUID() => instanceUUID;
        public void setInstanceUUID(string value) => instanceUUID = value;
        public string getInstanceName() => instanceName;
        public void setInstanceName(string value) => instanceName = value;
        public Boolean getActive() => active;
        public void setActive(Boolean value) => active = value;
    }
}
