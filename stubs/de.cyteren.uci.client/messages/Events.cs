// Stand-in for the vendor's UCI client library (IKVM-converted Java): the event interfaces of
// de.cyteren.integration.uci.java.v30.messages.events that the callers implement; the proxy calls them by name.
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using de.cyteren.integration.uci.v30.client;
using java.lang;
using java.util;

namespace de.cyteren.integration.uci.java.v30.messages.events
{
    public interface UciConnectionEvents
    {
        void receiveConnectionState(bool isConnected);
        void receiveConnectionError(UcpConnectionFailedException exception);
    }

    public interface UciSystemEvents
    {
        void receiveGlobalLineConfigChange(GlobalLineConfiguration globalLineConfiguration);
    }

    public interface UciCallEvents
    {
        void receiveCallState(Call call);
        void callChangesIdEvent(CallIdChanges callIdChanges);
        void acceptCall(AcceptCallRequest acceptCallRequest);
        void newMessageWaitingIndicationEvent(MessageWaitingIndicationInfo info);
    }

    public interface UciCallListEvents
    {
        void newCallListEntry(CallListEntry entry);
        void updatedCallListEntry(CallListEntry entry);
        void deletedCallListEntries(List ids);
    }

    public interface UciCcbsCallEvents
    {
        void receiveCcbsCallState(CcbsCall ccbsCall);
        void receiveCcbsAccountState(CcbsAccountState ccbsAccountState);
    }

    public interface UciConferenceCallEvents
    {
        void receiveConferenceCallState(ConferenceCall conferenceCall);
    }

    public interface UciFaxEvents
    {
        void receiveFaxState(Fax fax);
    }

    public interface UciFaxListEvents
    {
        void newFaxListEntry(FaxListEntry entry);
        void deletedFaxListEntries(List ids);
        void movedFaxListEntries(List movedData);
    }

    public interface UciFmcPhoneEvents
    {
        void fmcPhonesChangedEvent(List fmcPhones);
    }

    public interface UciFunctionKeyEvents
    {
        void receiveFunctionKeyState(FunctionKey functionKey);
        void functionKeysChanged(List functionKeys);
        void functionKeySearchTerminates(string searchId);
    }

    public interface UciGroupEvents
    {
        void groupSettingsChanged(List groupSettings);
    }

    public interface UciModuleInstanceEvents
    {
        void moduleInstanceStateChanged(ModuleInstance moduleInstance);
        void moduleInstanceRemoved(string instanceUuid);
        void moduleSubscriptionsTerminated();
    }

    public interface UciMonitorListEvents
    {
        void newMonitorListEntry(MonitorListEntry entry);
        void deletedMonitorListEntries(List ids);
    }

    public interface UciPhoneEvents
    {
        void newSoftPhoneRegisteredEvent(SoftPhoneRegistrationInfo info);
        void phonesChangedEvent(List phoneIds);
        void primaryPhoneChangedEvent(string phoneId);
    }

    public interface UciQueueEvents
    {
        void queueSettingChanged(Integer queueId);
        void queueSettingsChanged(List queueSettings);
        void queueAgentStateChanged(QueueAgentState queueAgentState);
        void queueAgentChangedEvent(Integer queueAccountId);
        void queueGroupChangedEvent(bool added, Integer queueAccountId);
        void queueCallEvent(UciQueueCall queueCall);
        void queueCallChangedIdEvent(string oldId, string newId);
        void queueStatisticsEvent(QueueStatistics queueStatistics);
    }

    public interface UciRedirectEvents
    {
        void redirectSettingsChanged(List redirectSettings);
    }

    public interface UciUserStateEvents
    {
        void userStateChanged(UserState userState);
        void accountRemoved(int accountId);
    }

    public interface UciVoicemailListEvents
    {
        void newVoicemailListEntry(VoicemailListEntry entry);
        void deletedVoicemailListEntries(List ids);
        void movedVoicemailListEntries(List movedData);
    }
}
