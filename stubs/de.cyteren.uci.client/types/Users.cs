// Stand-in for the vendor's UCI client library (IKVM-converted Java): the user, group and function key beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class UserState
    {
        private int accountId;
        private string avatarHash;
        private ChatPresenceState chatPresence = ChatPresenceState.UNAVAILABLE;
        private string chatPresenceMessage;
        private bool doNotDisturbSetting;
        private TelephonyUserState telephonyState = TelephonyUserState.UNAVAILABLE;
        private bool redirectAlwaysActive;

        public int getAccountId() => accountId;
        public void setAccountId(int value) => accountId = value;
        public string getAvatarHash() => avatarHash;
        public void setAvatarHash(string value) => avatarHash = value;
        public ChatPresenceState getChatPresence() => chatPresence;
        public void setChatPresence(ChatPresenceState value) => chatPresence = value;
        public string getChatPresenceMessage() => chatPresenceMessage;
        public void setChatPresenceMessage(string value) => chatPresenceMessage = value;
        public bool isDoNotDisturbSetting() => doNotDisturbSetting;
        public void setDoNotDisturbSetting(bool value) => doNotDisturbSetting = value;
        public TelephonyUserState getTelephonyState() => telephonyState;
        public void setTelephonyState(TelephonyUserState value) => telephonyState = value;
        public bool isRedirectAlwaysActive() => redirectAlwaysActive;
        public void setRedirectAlwaysActive(bool value) => redirectAlwaysActive = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class UserData
    {
        private int accountId;
        private string jabberId;
        private string firstName;
        private string lastName;
        private string email;
        private List phoneNumbers = new LinkedList();
        private Integer primaryInternalNumberId;

        public int getAccountId() => accountId;
        public void setAccountId(int value) => accountId = value;
        public string getJabberId() => jabberId;
        public void setJabberId(string value) => jabberId = value;
        public string getFirstName() => firstName;
        public void setFirstName(string value) => firstName = value;
        public string getLastName() => lastName;
        public void setLastName(string value) => lastName = value;
        public string getEmail() => email;
        public void setEmail(string value) => email = value;
        public List getPhoneNumbers() => phoneNumbers;
        public void setPhoneNumbers(List value) => phoneNumbers = value;
        public Integer getPrimaryInternalNumberId() => primaryInternalNumberId;
        public void setPrimaryInternalNumberId(Integer value) => primaryInternalNumberId = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class UserPhoneNumber
    {
        private int telephoneNumberId;
        private string phoneNumber;
        private string nationalPrefix;
        private string localPrefix;
        private bool faxNumber;
        private bool internalNumber;

        public int getTelephoneNumberId() => telephoneNumberId;
        public void setTelephoneNumberId(int value) => telephoneNumberId = value;
        public string getPhoneNumber() => phoneNumber;
        public void setPhoneNumber(string value) => phoneNumber = value;
        public string getNationalPrefix() => nationalPrefix;
        public void setNationalPrefix(string value) => nationalPrefix = value;
        public string getLocalPrefix() => localPrefix;
        public void setLocalPrefix(string value) => localPrefix = value;
        public bool isFaxNumber() => faxNumber;
        public void setFaxNumber(bool value) => faxNumber = value;
        public bool isInternalNumber() => internalNumber;
        public void setInternalNumber(bool value) => internalNumber = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class PhoneNumber
    {
        private string id;
        private string number;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getNumber() => number;
        public void setNumber(string value) => number = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class GroupSetting
    {
        private string id;
        private string logonId;
        private string name;
        private bool loggedOn;
        private List phoneNumbers = new LinkedList();

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getLogonId() => logonId;
        public void setLogonId(string value) => logonId = value;
        public string getName() => name;
        public void setName(string value) => name = value;
        public bool isLoggedOn() => loggedOn;
        public void setLoggedOn(bool value) => loggedOn = value;
        public List getPhoneNumbers() => phoneNumbers;
        public void setPhoneNumbers(List value) => phoneNumbers = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class FunctionKey
    {
        private string id;
        private FunctionKeyType type;
        private FunctionKeyState state;
        private string name;
        private int position;
        private string imageHash;
        private string chatId;
        private UserState userState;
        private string email;
        private string fax;
        private string homePhoneNumber;
        private string internalPhoneNumber;
        private string mobilePhoneNumber;
        private string phoneNumber;
        private string phoneNumber2;

        public string getId() => id;
        public void setId(string value) => id = value;
        public FunctionKeyType getType() => type;
        public void setType(FunctionKeyType value) => type = value;
        public FunctionKeyState getState() => state;
        public void setState(FunctionKeyState value) => state = value;
        public string getName() => name;
        public void setName(string value) => name = value;
        public int getPosition() => position;
        public void setPosition(int value) => position = value;
        public string getImageHash() => imageHash;
        public void setImageHash(string value) => imageHash = value;
        public string getChatId() => chatId;
        public void setChatId(string value) => chatId = value;
        public UserState getUserState() => userState;
        public void setUserState(UserState value) => userState = value;
        public string getEmail() => email;
        public void setEmail(string value) => email = value;
        public string getFax() => fax;
        public void setFax(string value) => fax = value;
        public string getHomePhoneNumber() => homePhoneNumber;
        public void setHomePhoneNumber(string value) => homePhoneNumber = value;
        public string getInternalPhoneNumber() => internalPhoneNumber;
        public void setInternalPhoneNumber(string value) => internalPhoneNumber = value;
        public string getMobilePhoneNumber() => mobilePhoneNumber;
        public void setMobilePhoneNumber(string value) => mobilePhoneNumber = value;
        public string getPhoneNumber() => phoneNumber;
        public void setPhoneNumber(string value) => phoneNumber = value;
        public string getPhoneNumber2() => phoneNumber2;
        public void setPhoneNumber2(string value) => phoneNumber2 = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class FunctionKeySearchResult
    {
        private string searchId;
        private List resultList = new LinkedList();

        public string getSearchId() => searchId;
        public void setSearchId(string value) => searchId = value;

        /// <summary>The found keys by key id.</summary>
        public Map getResultList()
        {
            var keys = new HashMap();
            for (var i = 0; i < resultList.size(); i++)
            {
                keys.put(((FunctionKey)resultList.get(i)).getId(), resultList.get(i));
            }

            return keys;
        }

        public void setResultList(List value) => resultList = value;
    }
}
