// Stand-in for the PBX: the answers to the UCI requests of one session's user, computed from the state. This part:
// subscriptions, system, account, user state and phone requests.
using System;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;

namespace PbxStandIn
{
    internal sealed partial class UciRequests : UciSystemRequests, UciAccountRequests, UciUserStateRequests, UciPhoneRequests
    {
        private static readonly string[] FeaturePermissions =
        {
            "addressbook", "call_recording", "calllist", "conference", "fax", "fkey_module_key", "fkey_show_forward_always_detail",
            "ifmc", "ifmc_edit", "instant_messaging", "instant_messaging_send_file", "quickdial", "redirection", "settings",
            "uci_autoprovisioning", "voicemail"
        };

        private readonly PbxState _state;
        private readonly PbxSession _session;

        public UciRequests(PbxState state, PbxSession session)
        {
            _state = state;
            _session = session;
        }

        private PbxUser User => _session.User;

        public void subscribeEvents(string eventsInterface) => _session.SubscribedEvents.Add(eventsInterface);

        public void unsubscribeEvents(string eventsInterface) => _session.SubscribedEvents.Remove(eventsInterface);

        public string getServerVersion() => "8.0.0.446";

        public string getTimeZoneId() =>
            TimeZoneInfo.TryConvertWindowsIdToIanaId(TimeZoneInfo.Local.Id, out var ianaId) ? ianaId : TimeZoneInfo.Local.Id;

        public GlobalLineConfiguration getGlobalLineConfiguration()
        {
            var numbers = _state.Users.Select(u => u.Data.Number).OrderBy(n => n.Length).ThenBy(n => n, StringComparer.Ordinal).ToList();
            var block = new InternalNumberBlock();
            block.setPrefix(string.Empty);
            block.setInternalNumberRangeStart(numbers.FirstOrDefault() ?? string.Empty);
            block.setInternalNumberRangeEnd(numbers.LastOrDefault() ?? string.Empty);
            var configuration = new GlobalLineConfiguration();
            configuration.setCountryCode(_state.Data.CountryCode);
            configuration.setAreaCode(_state.Data.AreaCode);
            configuration.setExternalPrefix(_state.Data.ExternalPrefix);
            configuration.setDeposit(_state.Data.ExternalPrefix);
            configuration.getLocalInternalNumberBlocks().add(block);
            return configuration;
        }

        public WebServerConfiguration getWebServerConfiguration()
        {
            var configuration = new WebServerConfiguration();
            configuration.setHttpPort(_state.WebPort);
            return configuration;
        }

        public List getPermissions(string filter) =>
            Bean.List((User.Data.Permissions ?? FeaturePermissions.ToList()).Where(p => string.IsNullOrEmpty(filter) || p.Contains(filter)));

        /// <summary>Grants only what the user has: a licence the PBX does not hold stays refused.</summary>
        public bool requestPermission(string permission) => (User.Data.Permissions ?? FeaturePermissions.ToList()).Contains(permission);

        public bool getPasswordChangeRequired() => User.Data.PasswordChangeRequired;

        public List searchUserData(string searchValue, List searchTypes)
        {
            var types = Enumerable.Range(0, searchTypes.size()).Select(searchTypes.get).ToList();
            return Bean.List(_state.Users.Where(u =>
                    (types.Contains(UserDataSearchType.BY_ACCOUNT_ID) && u.AccountId.ToString() == searchValue)
                    || (types.Contains(UserDataSearchType.BY_JABBER_ID) && string.Equals(u.JabberId, searchValue, StringComparison.OrdinalIgnoreCase))
                    || (types.Contains(UserDataSearchType.BY_PHONE_NUMBER) && RestEndpoint.Matches(u.Data.Number, searchValue))
                    || (types.Contains(UserDataSearchType.BY_NAME) && u.Data.Name.Contains(searchValue, StringComparison.OrdinalIgnoreCase)))
                .Select(UserData));
        }

        public UserState getUserState() => _state.UserState(User);

        public string getUserName() => User.Data.Name;

        public List getUserStatesByAccountId(List accountIds, bool subscribe)
        {
            var users = AccountIds(accountIds).Select(_state.UserByAccountId).Where(u => u != null).ToList();
            if (subscribe)
            {
                users.ForEach(u => _session.WatchedAccounts.Add(u.AccountId));
            }

            return Bean.List(users.Select(_state.UserState));
        }

        public void unsubscribeUserStatesByAccountId(List accountIds) => _session.WatchedAccounts.ExceptWith(AccountIds(accountIds));

        public void unsubscribeAllUserStates() => _session.WatchedAccounts.Clear();

        public List getCallInfoByAccountId(int accountId) =>
            CallInfos(_state.UserByAccountId(accountId) ?? throw PbxState.NotFound("account", accountId.ToString()));

        public void setChatPresenceMessage(string message)
        {
            User.PresenceMessage = message ?? string.Empty;
            _state.RaiseUserState(User);
        }

        public void setDoNotDisturbSetting(bool doNotDisturb)
        {
            User.DoNotDisturb = doNotDisturb;
            _state.RaiseUserState(User);
        }

        public List getPhoneIds() => Bean.List(new[] { User.DeskPhoneId, User.SoftPhoneId }.Where(id => id != null));

        public string getPrimaryPhoneId() => User.PrimaryPhoneId;

        public void setPrimaryPhoneId(string phoneId)
        {
            User.PrimaryPhoneId = phoneId != null && (phoneId == User.DeskPhoneId || phoneId == User.SoftPhoneId) ? phoneId : throw PbxState.NotFound("phone", phoneId);
            _state.Raise<UciPhoneEvents>(User, nameof(UciPhoneEvents.primaryPhoneChangedEvent), phoneId);
        }

        public SoftPhoneConfiguration registerSipPhone(SoftPhoneSetting setting)
        {
            var configuration = new SoftPhoneConfiguration();
            configuration.setSipUserId(User.SipUserId);
            configuration.setSipPassword(User.Data.Password);
            configuration.setRealm(_state.Host);
            configuration.setSipPort(_state.SipPort);
            User.SoftPhoneId = $"SIP/{configuration.getSipUserId()}";
            var registration = new SoftPhoneRegistrationInfo();
            registration.setPhoneId(User.SoftPhoneId);
            _state.Raise<UciPhoneEvents>(User, nameof(UciPhoneEvents.phonesChangedEvent), getPhoneIds());
            _state.Raise<UciPhoneEvents>(User, nameof(UciPhoneEvents.newSoftPhoneRegisteredEvent), registration);
            return configuration;
        }

        public bool getCallWaitingIndication() => User.CallWaiting;

        public void setCallWaitingIndication(bool enabled) => User.CallWaiting = enabled;

        /// <summary>The own number and the numbers of the user's groups and queues.</summary>
        public List getAvailableDisplayNumbers() => Bean.List(_state.GroupsOf(User).Select(g => g.Number).Prepend(User.Data.Number).Select(Bean.PhoneNumber));

        public string getDisplayNumberId() => User.DisplayNumberId ?? User.Data.Number;

        public void setDisplayNumberId(string displayNumberId) => User.DisplayNumberId = displayNumberId;

        private static int[] AccountIds(List accountIds) =>
            Enumerable.Range(0, accountIds.size()).Select(i => accountIds.get(i) is java.lang.Integer id ? id.intValue() : Convert.ToInt32(accountIds.get(i))).ToArray();

        private UserData UserData(PbxUser user)
        {
            var phoneNumber = new UserPhoneNumber();
            phoneNumber.setTelephoneNumberId(user.AccountId);
            phoneNumber.setPhoneNumber(user.Data.Number);
            phoneNumber.setInternalNumber(true);
            var data = new UserData();
            data.setAccountId(user.AccountId);
            data.setJabberId(user.JabberId);
            data.setFirstName(user.FirstName);
            data.setLastName(user.FamilyName);
            data.setEmail(user.Data.Email);
            data.getPhoneNumbers().add(phoneNumber);
            data.setPrimaryInternalNumberId(java.lang.Integer.valueOf(user.AccountId));
            return data;
        }

        private List CallInfos(PbxUser user) => Bean.List(_state.LegsOf(user).Select(leg =>
        {
            var info = new CallInfo();
            info.setDescription(leg.Call.isCaller().booleanValue() ? leg.Call.getCalledName() : leg.Call.getCallerName());
            info.setNumber(leg.Call.isCaller().booleanValue() ? leg.Call.getCalledNumber() : leg.Call.getCallerNumber());
            info.setDuration((int)(leg.Call.getDuration() / 1000));
            info.setState(leg.Call.getState() == CallState.CONNECTED ? CallInfoState.CONNECTED : CallInfoState.RINGING);
            return info;
        }));
    }
}
