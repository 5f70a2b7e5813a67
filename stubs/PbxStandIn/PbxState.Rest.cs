// Stand-in for the PBX: what the REST API keeps besides the users: login nonces and session tokens, the function key
// sets, the managed conferences and the contacts (seeded from the data). RestEndpoint reads and changes it under lock(this).
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using java.util;
using Newtonsoft.Json.Linq;

namespace PbxStandIn
{
    /// <summary>A managed conference as the client last sent it, with the id the PBX gave it.</summary>
    public class PbxConference
    {
        public int Id { get; init; }
        public JObject Body { get; set; }
        public bool Active { get; set; }
    }

    public partial class PbxState
    {
        private readonly HashSet<string> _nonces = new();
        private readonly Dictionary<string, PbxUser> _tokens = new();

        public List<PbxConference> Conferences { get; } = new();

        public List<PbxContactData> Contacts => Data.Contacts;

        internal string NewNonce()
        {
            var nonce = Guid.NewGuid().ToString("N");
            _nonces.Add(nonce);
            return nonce;
        }

        /// <summary>A token for the user whose REST secret (hex SHA-256 of "nonce:secret") matches; a nonce serves once.</summary>
        internal string Login(string nonce, string secret)
        {
            var user = nonce != null && _nonces.Remove(nonce) ? Users.FirstOrDefault(u => PbxUser.Sha256Hex(nonce + ":" + u.Secret) == secret) : null;
            return user == null ? null : NewToken(user);
        }

        internal string NewToken(PbxUser user)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return token;
        }

        internal PbxUser UserByToken(string token) => token != null && _tokens.TryGetValue(token, out var user) ? user : null;

        internal void Logout(string token) => _tokens.Remove(token ?? string.Empty);

        internal List<JObject> FunctionKeySet(PbxUser user) => user.FunctionKeys ?? Users.Where(u => u != user).Select((u, i) => new JObject
        {
            ["id"] = $"fk{u.AccountId}", ["functionKeyType"] = "BUSYLAMPFIELD", ["blfAccountId"] = u.AccountId, ["name"] = u.Data.Name, ["position"] = i
        }).ToList();

        internal void SetFunctionKeys(PbxUser user, IEnumerable<JObject> keys)
        {
            user.FunctionKeys = keys.ToList();
            foreach (var key in user.FunctionKeys)
            {
                key["id"] ??= (string)key["functionKeyType"] == "BUSYLAMPFIELD" ? $"fk{key["blfAccountId"]}" : NextId("key");
            }

            Raise<UciFunctionKeyEvents>(user, nameof(UciFunctionKeyEvents.functionKeysChanged), UciFunctionKeys(user));
        }

        /// <summary>The busy lamp fields of the user's key set, as the UCI side shows them.</summary>
        internal List UciFunctionKeys(PbxUser user) => Bean.List(FunctionKeySet(user).Where(k => (string)k["functionKeyType"] == "BUSYLAMPFIELD")
            .Select(k => UserByAccountId((int?)k["blfAccountId"] ?? 0)).Where(u => u != null).Select(FunctionKey));

        /// <summary>The managed conferences the user takes part in.</summary>
        internal IEnumerable<PbxConference> ConferencesOf(PbxUser user) => Conferences.Where(c => Participant(c, user) != null);

        /// <summary>A conference the user moderates: 404 when there is none with the id, 403 when the user does not moderate it.</summary>
        internal PbxConference ModeratedConference(PbxUser user, int conferenceId)
        {
            var conference = Conferences.FirstOrDefault(c => c.Id == conferenceId) ?? throw NotFound("conference", conferenceId.ToString());
            return (bool?)Participant(conference, user)?["isModerator"] == true
                ? conference
                : throw new UciError(403, $"{user.Data.LoginId} does not moderate conference {conferenceId}");
        }

        internal void AddConference(JObject body)
        {
            var conference = new PbxConference { Id = ++_lastId, Body = body };
            body["conferenceId"] = conference.Id;
            Conferences.Add(conference);
        }

        /// <summary>A started conference is active and calls, from the moderator who started it, the number of each participant
        /// marked to be called on start (a user's own number where the participant names none).</summary>
        internal void StartConference(PbxUser moderator, PbxConference conference)
        {
            conference.Active = true;
            foreach (var participant in conference.Body["participants"]?.Where(p => (bool?)p["callOnStart"] == true) ?? Enumerable.Empty<JToken>())
            {
                var number = (string)participant["phoneNumber"] ?? UserByAccountId((int?)participant["userId"] ?? 0)?.Data.Number;
                if (!string.IsNullOrEmpty(number))
                {
                    PlaceCall(moderator, number);
                }
            }
        }

        /// <summary>The folders the user sees: the public one and the user's private one.</summary>
        internal string[] TagsOf(PbxUser user) => new[] { "folder/all", $"folder/private/{user.Data.LoginId}" };

        internal IEnumerable<PbxContactData> ContactsOf(PbxUser user) => Contacts.Where(c => c.Tags.Intersect(TagsOf(user)).Any());

        internal PbxContactData Contact(PbxUser user, string contactId) =>
            ContactsOf(user).FirstOrDefault(c => c.Id == contactId) ?? throw NotFound("contact", contactId);

        private static JToken Participant(PbxConference conference, PbxUser user) =>
            conference.Body["participants"]?.FirstOrDefault(p => (int?)p["userId"] == user.AccountId);
    }
}
