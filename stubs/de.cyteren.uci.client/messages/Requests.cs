// Stand-in for the vendor's UCI client library (IKVM-converted Java): the request interfaces of
// de.cyteren.integration.uci.java.v30.messages.requests; UciProxy.getRequests implements them over the transport.
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.io;
using java.lang;
using java.util;

namespace de.cyteren.integration.uci.java.v30.messages.requests
{
    public interface UciSystemRequests
    {
        string getServerVersion();
        string getTimeZoneId();
        GlobalLineConfiguration getGlobalLineConfiguration();
        WebServerConfiguration getWebServerConfiguration();
        List getPermissions(string filter);
        bool requestPermission(string permission);
    }

    public interface UciAccountRequests
    {
        bool getPasswordChangeRequired();
        List searchUserData(string searchValue, List searchTypes);
    }

    public interface UciCallRequests
    {
        string placeCallWithPhone(string number, string phoneId, string displayNumberId);
        string placeConsultationCallWithPhone(string number, string phoneId, string displayNumberId, string callId);
        void hangupCall(string callId);
        void hold(string callId);
        void resume(string callId, string phoneId);
        void transfer(string activeCallId, string heldCallId);
        void transferConsultationCall(string callId);
        void transferToConferenceConsultationCall(string callId);
        void transferToVoicemailBox(string callId, string mailboxId);
        void forward(string callId, string number);
        void conference(List callIds, string phoneId);
        void monitor(string callId);
        void parkAndOrbit(string callId, string number, string phoneId);
        void playDtmf(string callId, string dtmf);
        void switchPhone(string callId);
        void grabVoicemailBoxCallerWithPhone(string callId, string phoneId);
        List getCallIds();
        Call getCallState(string callId);
        void getCurrentMessageWaitingState();
        byte[] getImageOfHash(string hash);
    }

    public interface UciCallListRequests
    {
        ListResult getCallList(long endTime, long startTime, CallDirection direction, CallResult result, string groupId,
            CallListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        void deleteCallListEntries(List ids);
        void setCallListEntryComment(string id, string comment);
        void clearCallListEntryComment(string id);
        void setCallListEntryCalledBack(string id, bool calledBack);
    }

    public interface UciCcbsCallRequests
    {
        void ccbs(string callId);
        void removeAvailableCcbs(string callId);
    }

    public interface UciConferenceCallRequests
    {
        List getAllConferences();
        List getAllConferenceCallsInRoom(string roomId);
        void callNumberToConference(string roomId, string number);
        void joinToConference(string roomId, string phoneId);
        void leaveConference(string roomId);
        void quitConference(string roomId);
        void listenToConference(string callId, bool listen);
        void muteToConference(string callId, bool mute);
        void transferToConference(string roomId, string callId);
        void wantToTalkToConference(string callId);
        void allCanSpeakInRoom(string roomId);
        void allHearInRoom(string roomId);
        void onlyOneCanSpeakInRoom(string callId);
        void hangupCall(string callId);
    }

    public interface UciFaxRequests
    {
        string sendFax(string number, string displayNumberId, string coverPage, File document);
        List getFaxIds();
        Fax getFaxState(string faxId);
    }

    public interface UciFaxListRequests
    {
        ListResult getFaxList(long endTime, long startTime, FaxFolder folder, string groupRestriction,
            FaxListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        File getFaxFile(string id);
        void deleteFaxListEntry(string id);
        void deleteFaxListEntries(List ids);
        void moveFaxListEntry(string id, FaxFolder folder);
        void moveFaxListEntries(List ids, FaxFolder folder);
    }

    public interface UciFmcPhoneRequests
    {
        List getFmcPhones();
        void saveFmcPhone(FmcPhone fmcPhone);
        void deleteFmcPhone(FmcPhone fmcPhone);
    }

    public interface UciFunctionKeyRequests
    {
        Collection getFunctionKeys();
        void pressKey(string keyId);
        void pressKey(string keyId, string param);
        List getCallInfoForKey(string keyId);
        byte[] getImageForKey(string keyId);
        List getRedirectSettingsForKey(string keyId);
        FunctionKeySearchResult searchFunctionKeys(string term, string searchId);
        FunctionKeySearchResult searchFunctionKeysByAccountId(Integer accountId, string searchId);
        FunctionKeySearchResult searchFunctionKeysByEmail(string email, string searchId);
        FunctionKeySearchResult searchFunctionKeysByJabberId(string jabberId, string searchId);
        void terminateSearchRequest(string searchId);
    }

    public interface UciGroupRequests
    {
        List getGroupSettings();
        void setGroupSetting(GroupSetting groupSetting);
    }

    public interface UciModuleInstanceRequests
    {
        List getModuleInstances();
        void setModuleInstanceState(List instanceUuids, Boolean active);
        void subscribeForModuleInstanceState(List instanceUuids);
    }

    public interface UciMonitorListRequests
    {
        ListResult getMonitorList(long startTime, long endTime, MonitorListEntryProperties orderBy, OrderDirection orderDirection,
            int startOffset, int count);
        File getMonitorFile(string id);
        void deleteMonitorListEntry(string id);
        void deleteMonitorListEntries(List ids);
    }

    public interface UciPhoneRequests
    {
        List getPhoneIds();
        string getPrimaryPhoneId();
        void setPrimaryPhoneId(string phoneId);
        SoftPhoneConfiguration registerSipPhone(SoftPhoneSetting setting);
        bool getCallWaitingIndication();
        void setCallWaitingIndication(bool enabled);
        List getAvailableDisplayNumbers();
        string getDisplayNumberId();
        void setDisplayNumberId(string displayNumberId);
    }

    public interface UciQueueRequests
    {
        List getQueueSettings();
        List getQueueCalls();
        List getQueueAgents(int queueAccountId);
        QueueStatistics getQueueStatistics(int queueAccountId);
        void grabQueueCaller(int queueAccountId, string phoneId, string callId);
    }

    public interface UciRedirectRequests
    {
        List getRedirectSettings(RedirectSettingType type, string filter, RedirectSettingProperties orderBy, OrderDirection orderDirection);
        void setRedirectSetting(RedirectSetting redirectSetting);
    }

    public interface UciUserStateRequests
    {
        UserState getUserState();
        string getUserName();
        List getUserStatesByAccountId(List accountIds, bool subscribe);
        void unsubscribeUserStatesByAccountId(List accountIds);
        void unsubscribeAllUserStates();
        List getCallInfoByAccountId(int accountId);
        void setChatPresenceMessage(string message);
        void setDoNotDisturbSetting(bool doNotDisturb);
    }

    public interface UciVoicemailListRequests
    {
        ListResult getVoicemailList(long endTime, long startTime, string mailboxFilter, VoicemailFolder folder,
            VoicemailListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        List getMailboxes();
        File getVoicemailFile(string id);
        void callVoicemailWithPhone(string id, string phoneId);
        void deleteVoicemailListEntry(string id);
        void deleteVoicemailListEntries(List ids);
        void moveVoicemailListEntry(string id, VoicemailFolder folder);
        void moveVoicemailListEntries(List ids, VoicemailFolder folder);
    }
}
