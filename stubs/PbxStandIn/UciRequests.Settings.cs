// Stand-in for the PBX: the answers to the redirect, group, queue, FMC phone, module and function key requests of one
// session's user. Function keys are the busy lamp fields of the user's key set (the one the REST API edits); groups,
// queues and modules come from the data.
using System;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;

namespace PbxStandIn
{
    internal sealed partial class UciRequests : UciRedirectRequests, UciGroupRequests, UciQueueRequests, UciFmcPhoneRequests,
        UciModuleInstanceRequests, UciFunctionKeyRequests
    {
        public List getRedirectSettings(RedirectSettingType type, string filter, RedirectSettingProperties orderBy, OrderDirection orderDirection) =>
            Bean.List(User.Redirects.Where(r => type == null || r.getType() == type));

        public void setRedirectSetting(RedirectSetting redirectSetting)
        {
            var index = User.Redirects.FindIndex(r => r.getType() == redirectSetting.getType() && r.getCalledNumberId() == redirectSetting.getCalledNumberId());
            User.Redirects[index >= 0 ? index : throw PbxState.NotFound("redirect", redirectSetting.getCalledNumberId())] = redirectSetting;
            _state.Raise<UciRedirectEvents>(User, nameof(UciRedirectEvents.redirectSettingsChanged), Bean.List(new[] { redirectSetting }));
            _state.RaiseUserState(User);
        }

        /// <summary>The user's groups and queues; logged on is what the user last set.</summary>
        public List getGroupSettings() => Bean.List(_state.GroupsOf(User).Select(g =>
        {
            var setting = new GroupSetting();
            setting.setId(g.Id);
            setting.setName(g.Name);
            setting.setLogonId(User.Data.LoginId);
            setting.setLoggedOn(User.LoggedOnGroups.Contains(g.Id));
            setting.getPhoneNumbers().add(Bean.PhoneNumber(g.Number));
            return setting;
        }));

        /// <summary>Logs the user on or off at a group or queue; the agents' state changes for everyone.</summary>
        public void setGroupSetting(GroupSetting groupSetting)
        {
            if (!_state.GroupsOf(User).Any(g => g.Id == groupSetting.getId()))
            {
                throw PbxState.NotFound("group", groupSetting.getId());
            }

            if (groupSetting.isLoggedOn())
            {
                User.LoggedOnGroups.Add(groupSetting.getId());
            }
            else
            {
                User.LoggedOnGroups.Remove(groupSetting.getId());
            }

            _state.Raise<UciGroupEvents>(User, nameof(UciGroupEvents.groupSettingsChanged), getGroupSettings());
            _state.RaiseUserState(User);
        }

        public List getQueueSettings() => Bean.List(_state.Data.Queues.Select(q =>
        {
            var setting = new QueueSetting();
            setting.setId(q.AccountId);
            setting.setAccountId(q.AccountId);
            setting.setName(q.Name);
            setting.setMaxWaitingTime(120);
            setting.setSize(10);
            return setting;
        }));

        /// <summary>The calls in the queues the user is an agent of.</summary>
        public List getQueueCalls() => Bean.List(_state.QueueCalls.Where(c => c.Queue.Members.Contains(User.Data.LoginId)).Select(_state.QueueCallBean));

        public List getQueueAgents(int queueAccountId) =>
            Bean.List(Queue(queueAccountId).Members.Select(_state.FindUser).Where(u => u != null).Select(u => _state.QueueAgentState(Queue(queueAccountId), u)));

        public QueueStatistics getQueueStatistics(int queueAccountId) => _state.QueueStatistics(Queue(queueAccountId));

        public void grabQueueCaller(int queueAccountId, string phoneId, string callId) => _state.GrabQueueCall(Queue(queueAccountId), User, phoneId, callId);

        public List getFmcPhones() => Bean.List(User.FmcPhones);

        public void saveFmcPhone(FmcPhone fmcPhone)
        {
            if (fmcPhone.getFmcId() == 0)
            {
                fmcPhone.setFmcId(User.FmcPhones.Select(p => p.getFmcId()).DefaultIfEmpty(0).Max() + 1);
            }

            User.FmcPhones.RemoveAll(p => p.getFmcId() == fmcPhone.getFmcId());
            User.FmcPhones.Add(fmcPhone);
            _state.Raise<UciFmcPhoneEvents>(User, nameof(UciFmcPhoneEvents.fmcPhonesChangedEvent), getFmcPhones());
        }

        public void deleteFmcPhone(FmcPhone fmcPhone)
        {
            User.FmcPhones.RemoveAll(p => p.getFmcId() == fmcPhone.getFmcId());
            _state.Raise<UciFmcPhoneEvents>(User, nameof(UciFmcPhoneEvents.fmcPhonesChangedEvent), getFmcPhones());
        }

        public List getModuleInstances() => Bean.List(_state.Modules);

        public void setModuleInstanceState(List instanceUuids, java.lang.Boolean active)
        {
            foreach (var module in _state.Modules.Where(m => Contains(instanceUuids, m.getInstanceUUID())))
            {
                module.setActive(active);
                foreach (var user in _state.Users)
                {
                    if (_state.Sessions(user).Any(s => s.WatchedModules.Contains(module.getInstanceUUID())))
                    {
                        _state.Raise<UciModuleInstanceEvents>(user, nameof(UciModuleInstanceEvents.moduleInstanceStateChanged), module);
                    }
                }
            }
        }

        public void subscribeForModuleInstanceState(List instanceUuids) =>
            _session.WatchedModules.UnionWith(Enumerable.Range(0, instanceUuids.size()).Select(i => (string)instanceUuids.get(i)));

        public Collection getFunctionKeys() => _state.UciFunctionKeys(User);

        /// <summary>Pressing a busy lamp field key calls its user.</summary>
        public void pressKey(string keyId) => placeCallWithPhone(KeyUser(keyId).Data.Number, User.PrimaryPhoneId, null);

        public void pressKey(string keyId, string param) => pressKey(keyId);

        public List getCallInfoForKey(string keyId) => CallInfos(KeyUser(keyId));

        public byte[] getImageForKey(string keyId) => KeyUser(keyId).Avatar;

        public List getRedirectSettingsForKey(string keyId) => Bean.List(KeyUser(keyId).Redirects);

        public FunctionKeySearchResult searchFunctionKeys(string term, string searchId) =>
            SearchResult(searchId, u => u.Data.Name.Contains(term, StringComparison.OrdinalIgnoreCase) || RestEndpoint.Matches(u.Data.Number, term));

        public FunctionKeySearchResult searchFunctionKeysByAccountId(java.lang.Integer accountId, string searchId) =>
            SearchResult(searchId, u => u.AccountId == accountId.intValue());

        public FunctionKeySearchResult searchFunctionKeysByEmail(string email, string searchId) =>
            SearchResult(searchId, u => string.Equals(u.Data.Email, email, StringComparison.OrdinalIgnoreCase));

        public FunctionKeySearchResult searchFunctionKeysByJabberId(string jabberId, string searchId) =>
            SearchResult(searchId, u => string.Equals(u.JabberId, jabberId, StringComparison.OrdinalIgnoreCase));

        public void terminateSearchRequest(string searchId)
        {
        }

        private PbxQueueData Queue(int queueAccountId) =>
            _state.Data.Queues.FirstOrDefault(q => q.AccountId == queueAccountId) ?? throw PbxState.NotFound("queue", queueAccountId.ToString());

        private PbxUser KeyUser(string keyId) =>
            _state.Users.FirstOrDefault(u => $"fk{u.AccountId}" == keyId) ?? throw PbxState.NotFound("function key", keyId);

        private FunctionKeySearchResult SearchResult(string searchId, Func<PbxUser, bool> match)
        {
            var result = new FunctionKeySearchResult();
            result.setSearchId(searchId);
            result.setResultList(Bean.List(_state.Users.Where(match).Select(_state.FunctionKey)));
            return result;
        }
    }
}
