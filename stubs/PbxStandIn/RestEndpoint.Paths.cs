// Stand-in for the PBX: the REST paths and their answers, computed from the state and the request. Users are known by
// their account id, a phone number by its digits (as the UCI side names display numbers), function keys by their id.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PbxStandIn
{
    internal sealed partial class RestEndpoint
    {
        /// <summary>The attributes of a contact: name, display key and English label.</summary>
        private static readonly (string Name, string DisplayKey, string Label)[] ContactAttributes =
        {
            ("firstname", "NAME", "First name"), ("familyname", "SURNAME", "Last name"), ("company", "COMPANY", "Company"),
            ("phone", "PHONE_NUMBER", "Phone"), ("mobile", "MOBILE_PHONE_NUMBER", "Mobile"), ("email", "EMAIL", "E-mail")
        };

        private static readonly Dictionary<string, string[]> ContactBlocks = new()
        {
            ["summary"] = new[] { "firstname", "familyname", "company" },
            ["phonenumbers"] = new[] { "phone", "mobile" },
            ["contact"] = new[] { "firstname", "familyname", "company" },
            ["communication"] = new[] { "phone", "mobile", "email" }
        };

        private void MapPaths()
        {
            MapTranscriptionPaths();
            Map("GET", "login", _ => new { loginType = "Internal", nonce = _state.NewNonce() });
            Map("POST", "login", r => new
            {
                token = _state.Login((string)r.Json["nonce"], (string)r.Json["secret"]) ?? throw new UciError(400, "Wrong login name or password")
            });
            Map("DELETE", "login", r => Done(() => _state.Logout(r.Headers["authToken"])));

            Map("GET", "users/me", r => UserJson(r.User));
            Map("GET", "users/{userId}", r => UserJson(r.Account("userId")));
            Map("PUT", "users/{userId}", r => Done(() => SaveUser(r.Account("userId"), r.Json, r["applyStandardPermissions"] == "true")));
            Map("PUT", "users/{userId}/avatar", r => Done(() => _state.RaiseUserState(r.Account("userId"), r.Body)));
            Map("DELETE", "users/{userId}/avatar", r => Done(() => _state.RaiseUserState(r.Account("userId"), null)));
            Map("GET", "users/{userId}/phonenumbers", r => new[] { new { phoneNumberId = int.Parse(r.Account("userId").Data.Number), serviceId = 1 } });
            Map("GET", "accounts", _ => Accounts());
            Map("GET", "users/{userId}/phonenumberconfig", r =>
            {
                _ = r.Account("userId");
                return new JObject(); // the users have no external number that could be the primary one
            });
            Map("GET", "phonenumbers/{phoneNumberId}", r => new
            {
                number = (_state.UserByNumber(r["phoneNumberId"]) ?? throw PbxState.NotFound("phone number", r["phoneNumberId"])).Data.Number,
                isExternal = false, nationalPrefix = _state.Data.CountryCode, localPrefix = _state.Data.AreaCode
            });

            Map("GET", "functionkeysets/0/functionkeys", r => _state.FunctionKeySet(r.User));
            Map("PUT", "functionkeysets/0/functionkeys", r => Done(() => _state.SetFunctionKeys(r.User, r.Json.Children<JObject>())));
            Map("GET", "functionkeysets/0/functionkeys/{keyId}/edit", r => EditKey(_state.FunctionKeySet(r.User).FirstOrDefault(k => (string)k["id"] == r["keyId"])
                ?? throw PbxState.NotFound("function key", r["keyId"])));
            Map("GET", "functionkeys/defaults", _ => EditKey(new JObject { ["functionKeyType"] = "BUSYLAMPFIELD" }));
            Map("GET", "functionkeysets/0/phones", r => r.User.FunctionKeyPhones);
            Map("PUT", "functionkeysets/0/phones/{phone}", r => Done(() => r.User.FunctionKeyPhones.Add(
                r["phone"] == r.User.DeskPhoneId || r["phone"] == r.User.SoftPhoneId ? r["phone"] : throw PbxState.NotFound("phone", r["phone"]))));

            Map("GET", "conferences/configuration", _ => new JObject());
            Map("GET", "users/{userId}/conferences", r => Page(_state.ConferencesOf(r.Account("userId")), r, (c, sort) => c.Body[sort], "startTime").Select(c => new
            {
                conferenceId = c.Id, name = (string)c.Body["name"], startTime = (long?)c.Body["startTime"], isActive = c.Active,
                isTerminated = (string)c.Body["occurrence"] == "ONCE" && DateTimeOffset.FromUnixTimeMilliseconds((long?)c.Body["startTime"] ?? 0).Date < DateTime.UtcNow.Date
            }));
            Map("POST", "users/{userId}/conferences", r => Done(() => _state.AddConference((JObject)r.Json)));
            Map("GET", "users/{userId}/conferences/{conferenceId}", r => _state.ModeratedConference(r.Account("userId"), r.Int("conferenceId")).Body);
            Map("PUT", "users/{userId}/conferences/{conferenceId}", r => Done(() =>
            {
                var conference = _state.ModeratedConference(r.Account("userId"), r.Int("conferenceId"));
                conference.Body = (JObject)r.Json;
                conference.Body["conferenceId"] = conference.Id;
            }));
            Map("DELETE", "users/{userId}/conferences/{conferenceId}", r => Done(() =>
                _state.Conferences.Remove(_state.ModeratedConference(r.Account("userId"), r.Int("conferenceId")))));
            Map("POST", "users/{userId}/conferences/{conferenceId}/start", r => Done(() =>
                _state.StartConference(r.Account("userId"), _state.ModeratedConference(r.Account("userId"), r.Int("conferenceId")))));

            Map("GET", "contacts/scheme", _ => new { summaryBlock = Block("summary"), detailBlocks = new[] { Block("contact"), Block("communication") } });
            Map("GET", "contacts/tags", r => _state.TagsOf(r.User).Select(tag => TagJson(tag)));
            Map("GET", "contacts", r => new
            {
                contacts = Page(_state.ContactsOf(r.User).Where(c => r.Query.GetValues("tags")?.Intersect(c.Tags).Any() ?? true)
                        .Where(c => string.IsNullOrEmpty(r["searchTerms"]) || c.Values.Values.Any(v => Matches(v, r["searchTerms"]))),
                    r, (c, sort) => c.Values.GetValueOrDefault(sort), "familyname").Select(c => new
                {
                    id = c.Id, summaryValues = ContactBlocks["summary"].Select(c.Values.GetValueOrDefault),
                    phoneNumberValues = ContactBlocks["phonenumbers"].Select(c.Values.GetValueOrDefault), additionalValues = new JObject()
                }),
                summaryBlockSchema = Block("summary"), phoneNumbersBlockSchema = Block("phonenumbers")
            });
            Map("GET", "contacts/{contactId}", r =>
            {
                var contact = _state.Contact(r.User, r["contactId"]);
                return new
                {
                    id = contact.Id, editable = true, tags = contact.Tags.Select(TagJson),
                    blocks = new[] { Block("contact", contact), Block("communication", contact) }
                };
            });
            Map("POST", "contacts", r => Done(() => _state.Contacts.Add(Contact(r.Json, (string)r.Json["id"] ?? Guid.NewGuid().ToString()))));
            Map("PUT", "contacts/{contactId}", r => Done(() =>
                _state.Contacts[_state.Contacts.IndexOf(_state.Contact(r.User, r["contactId"]))] = Contact(r.Json, r["contactId"])));
            Map("DELETE", "contacts/{contactId}", r => Done(() => _state.Contacts.Remove(_state.Contact(r.User, r["contactId"]))));

            Map("GET", "neon/authentication", r => new { id = _state.Host, token = _state.NewToken(r.User) });
        }

        /// <summary>A contact's value matches a search term that it contains; a number also matches when their digits do.</summary>
        internal static bool Matches(string value, string searchTerm)
        {
            static string Digits(string text) => new(text.Where(char.IsDigit).ToArray());
            return value.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)
                   || (Digits(searchTerm).Length > 0 && Digits(searchTerm).Length == searchTerm.Length && Digits(value).Contains(searchTerm));
        }

        /// <summary>Does what a path changes; it answers without a body.</summary>
        private static object Done(Action change)
        {
            change();
            return null;
        }

        private static object UserJson(PbxUser user) => new { id = user.AccountId, firstName = user.FirstName, familyName = user.FamilyName };

        private static void SaveUser(PbxUser user, JToken json, bool applyStandardPermissions)
        {
            var name = $"{(string)json["firstName"] ?? user.FirstName} {(string)json["familyName"] ?? user.FamilyName}".Trim();
            user.Data.Name = name;
            user.Data.Password = (string)json["password"] ?? user.Data.Password;
            user.Data.Permissions = applyStandardPermissions ? null : user.Data.Permissions;
        }

        private IEnumerable<object> Accounts() => _state.Users.Select(u => new { id = u.AccountId, name = u.Data.Name });

        private object EditKey(JObject key) => (string)key["functionKeyType"] != "BUSYLAMPFIELD" ? new JObject() : new
        {
            editFunctionKeyBusyLampField = new
            {
                availableAccounts = Accounts(), blfAccountId = (int?)key["blfAccountId"], name = (string)key["name"],
                number = _state.UserByAccountId((int?)key["blfAccountId"] ?? 0)?.Data.Number
            }
        };

        private static object TagJson(string tag) => new
        {
            id = tag, name = tag, owner = tag.StartsWith("folder/private/") ? tag["folder/private/".Length..] : string.Empty,
            alias = tag.StartsWith("folder/private/") ? "de.fensavex.cyteren.addressbook.folder.private" : "de.fensavex.cyteren.addressbook.folder.all"
        };

        /// <summary>A block of the contact scheme, with the contact's values when one is given.</summary>
        private static object Block(string name, PbxContactData contact = null) => new
        {
            name, resourceKey = name, attributes = ContactBlocks[name].Select(a => ContactAttributes.First(c => c.Name == a)).Select(a => new
            {
                name = a.Name, displayKey = a.DisplayKey, i18nDisplayName = a.Label, value = contact?.Values.GetValueOrDefault(a.Name)
            })
        };

        /// <summary>A contact from the client's JSON: the ids of its tags and the non-empty attribute values of its blocks.</summary>
        private static PbxContactData Contact(JToken json, string id) => new()
        {
            Id = id,
            Tags = json["tags"]?.Select(t => (string)t["id"]).ToList() ?? new List<string>(),
            Values = json["blocks"]?.SelectMany(b => b["attributes"] ?? new JArray()).Where(a => !string.IsNullOrEmpty((string)a["value"]))
                .GroupBy(a => (string)a["name"]).ToDictionary(g => g.Key, g => (string)g.First()["value"]) ?? new Dictionary<string, string>()
        };
    }
}
