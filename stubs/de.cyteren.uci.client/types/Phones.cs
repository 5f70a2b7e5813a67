// Stand-in for the vendor's UCI client library (IKVM-converted Java): the phone, FMC phone and soft phone beans of
// de.cyteren.integration.uci.java.v30.types, Java beans with getters and setters.
using de.cyteren.integration.uci.java.v30.values;
using java.lang;
using java.util;
using Newtonsoft.Json;

namespace de.cyteren.integration.uci.java.v30.types
{
    [JsonObject(MemberSerialization.Fields)]
    public class FmcPhone
    {
        private int fmcId;
        private int telephoneId;
        private string number;
        private int delay;
        private bool confirm;
        private bool active;
        private List schedules = new LinkedList();

        public int getFmcId() => fmcId;
        public void setFmcId(int value) => fmcId = value;
        public int getTelephoneId() => telephoneId;
        public void setTelephoneId(int value) => telephoneId = value;
        public string getNumber() => number;
        public void setNumber(string value) => number = value;
        public int getDelay() => delay;
        public void setDelay(int value) => delay = value;
        public bool isConfirm() => confirm;
        public void setConfirm(bool value) => confirm = value;
        public bool isActive() => active;
        public void setActive(bool value) => active = value;
        public List getSchedules() => schedules;
        public void setSchedules(List value) => schedules = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class FmcScheduleEntry
    {
        private bool monday;
        private bool tuesday;
        private bool wednesday;
        private bool thursday;
        private bool friday;
        private bool saturday;
        private bool sunday;
        private string timeBegin;
        private string timeEnd;

        public bool isMonday() => monday;
        public void setMonday(bool value) => monday = value;
        public bool isTuesday() => tuesday;
        public void setTuesday(bool value) => tuesday = value;
        public bool isWednesday() => wednesday;
        public void setWednesday(bool value) => wednesday = value;
        public bool isThursday() => thursday;
        public void setThursday(bool value) => thursday = value;
        public bool isFriday() => friday;
        public void setFriday(bool value) => friday = value;
        public bool isSaturday() => saturday;
        public void setSaturday(bool value) => saturday = value;
        public bool isSunday() => sunday;
        public void setSunday(bool value) => sunday = value;
        public string getTimeBegin() => timeBegin;
        public void setTimeBegin(string value) => timeBegin = value;
        public string getTimeEnd() => timeEnd;
        public void setTimeEnd(string value) => timeEnd = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class SoftPhoneSetting
    {
        private SoftPhoneSetting() { }
        public SoftPhoneSetting(string id) => this.id = id;

        private string id;
        private string codecs;
        private SoftPhoneNatType natType;

        public string getId() => id;
        public void setId(string value) => id = value;
        public string getCodecs() => codecs;
        public void setCodecs(string value) => codecs = value;
        public SoftPhoneNatType getNatType() => natType;
        public void setNatType(SoftPhoneNatType value) => natType = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class SoftPhoneConfiguration
    {
        private string sipUserId;
        private string sipPassword;
        private string realm;
        private int sipPort;

        public string getSipUserId() => sipUserId;
        public void setSipUserId(string value) => sipUserId = value;
        public string getSipPassword() => sipPassword;
        public void setSipPassword(string value) => sipPassword = value;
        public string getRealm() => realm;
        public void setRealm(string value) => realm = value;
        public int getSipPort() => sipPort;
        public void setSipPort(int value) => sipPort = value;
    }

    [JsonObject(MemberSerialization.Fields)]
    public class SoftPhoneRegistrationInfo
    {
        private string phoneId;

        public string getPhoneId() => phoneId;
        public void setPhoneId(string value) => phoneId = value;
    }
}
