// Stand-in for the PBX: everything it keeps in memory (users, sessions, calls, conference rooms, modules), and the
// events it raises to the sessions of the users a change concerns. Requests and the public methods run under
// lock(this).
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public partial class PbxState
    {
        private readonly List<PbxSession> _sessions = new();
        private int _lastId;

        internal PbxState(PbxData data, string host, int webPort)
        {
            Data = data;
            Host = host;
            WebPort = webPort;
            Users = data.Users.Select((user, i) => new PbxUser(user, i + 1)).ToList();
            foreach (var module in data.Modules)
            {
                var instance = new ModuleInstance();
                instance.setInstanceUUID(module.InstanceUUID);
                instance.setInstanceName(module.Name);
                instance.setActive(java.lang.Boolean.valueOf(module.Active));
                Modules.Add(instance);
            }
        }

        public PbxData Data { get; }

        public string Host { get; }

        /// <summary>The HTTP port of the REST API, as getWebServerConfiguration tells it.</summary>
        public int WebPort { get; }

        public List<PbxUser> Users { get; }

        public List<ModuleInstance> Modules { get; } = new();

        public PbxUser FindUser(string loginId) => Users.FirstOrDefault(u => u.Data.LoginId == loginId);

        internal PbxUser UserByNumber(string number) => Users.FirstOrDefault(u => u.Data.Number == InternalNumber(number));

        /// <summary>The number as the PBX knows it: dialled with the PBX's own location prefix (+, country and area code, as the
        /// client's number converter adds it to a number it does not know as internal), the internal number after it.</summary>
        internal string InternalNumber(string number)
        {
            var location = $"+{Data.CountryCode}{Data.AreaCode}";
            number = number?.Trim();
            return number?.StartsWith(location) == true ? number[location.Length..] : number;
        }

        internal PbxUser UserByAccountId(int accountId) => Users.FirstOrDefault(u => u.AccountId == accountId);

        internal string NextId(string prefix) => $"{prefix}{++_lastId}";

        internal IEnumerable<PbxSession> Sessions(PbxUser user) => _sessions.Where(s => s.User == user).ToList();

        internal void AddSession(PbxSession session)
        {
            lock (this)
            {
                _sessions.Add(session);
                RaiseUserState(session.User);
            }
        }

        internal void RemoveSession(PbxSession session)
        {
            lock (this)
            {
                if (_sessions.Remove(session))
                {
                    RaiseUserState(session.User);
                }
            }
        }

        internal void CloseSessions()
        {
            lock (this)
            {
                _sessions.ForEach(s => s.Close());
            }
        }

        /// <summary>Sends an event to the user's sessions that subscribed to its interface.</summary>
        internal void Raise<TEvents>(PbxUser user, string method, params object[] args)
        {
            var eventMethod = typeof(TEvents).GetMethod(method)!;
            foreach (var session in Sessions(user).Where(s => s.SubscribedEvents.Contains(typeof(TEvents).Name)))
            {
                session.SendEvent(eventMethod, args);
            }
        }

        /// <summary>A user's presence or telephony changed: the user and everyone watching hear of it.</summary>
        internal void RaiseUserState(PbxUser user)
        {
            var state = UserState(user);
            foreach (var watcher in Users.Where(u => u == user || _sessions.Any(s => s.User == u && s.WatchedAccounts.Contains(user.AccountId))))
            {
                Raise<UciUserStateEvents>(watcher, nameof(UciUserStateEvents.userStateChanged), state);
            }

            foreach (var other in Users.Where(u => u != user))
            {
                Raise<UciFunctionKeyEvents>(other, nameof(UciFunctionKeyEvents.receiveFunctionKeyState), FunctionKey(user));
            }

            foreach (var queue in Data.Queues.Where(q => q.Members.Contains(user.Data.LoginId)))
            {
                Users.ForEach(u => Raise<UciQueueEvents>(u, nameof(UciQueueEvents.queueAgentStateChanged), QueueAgentState(queue, user)));
                Users.ForEach(u => Raise<UciQueueEvents>(u, nameof(UciQueueEvents.queueStatisticsEvent), QueueStatistics(queue)));
            }
        }

        internal UserState UserState(PbxUser user)
        {
            var state = new UserState();
            state.setAccountId(user.AccountId);
            state.setChatPresence(ChatPresence(user));
            state.setAvatarHash(AvatarHash(user));
            state.setChatPresenceMessage(user.PresenceMessage);
            state.setDoNotDisturbSetting(user.DoNotDisturb);
            state.setRedirectAlwaysActive(user.Redirects.Any(r => r.getType() == RedirectSettingType.ALWAYS && r.isEnabled()));
            var legs = LegsOf(user).ToList();
            state.setTelephonyState(legs.Any(l => l.Call.getState() == CallState.RINGING) ? TelephonyUserState.RINGING
                : legs.Any() ? TelephonyUserState.BUSY : Paused(user) ? TelephonyUserState.QUEUE_PAUSE : TelephonyUserState.AVAILABLE);
            return state;
        }

        internal FunctionKey FunctionKey(PbxUser user)
        {
            var key = new FunctionKey();
            key.setId($"fk{user.AccountId}");
            key.setType(FunctionKeyType.LDG);
            key.setName(user.Data.Name);
            key.setPosition(user.AccountId);
            key.setChatId(user.JabberId);
            key.setEmail(user.Data.Email);
            key.setInternalPhoneNumber(user.Data.Number);
            key.setUserState(UserState(user));
            var telephony = key.getUserState().getTelephonyState();
            key.setState(telephony == TelephonyUserState.RINGING ? FunctionKeyState.RINGING
                : telephony == TelephonyUserState.BUSY ? FunctionKeyState.BUSY : FunctionKeyState.IDLE);
            return key;
        }

        internal static UciError NotFound(string what, string id) => new(404, $"Unknown {what} {id}");
    }
}
