// Stand-in for the PBX: one user as the PBX keeps it, with what changes while it runs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using Newtonsoft.Json.Linq;

namespace PbxStandIn
{
    public class PbxUser
    {
        internal PbxUser(PbxUserData data, int accountId)
        {
            Data = data;
            AccountId = accountId;
            PrimaryPhoneId = DeskPhoneId;
            FunctionKeyPhones.Add(DeskPhoneId);
            foreach (var type in RedirectSettingType.values())
            {
                var redirect = new RedirectSetting();
                redirect.setCalledNumber(data.Number);
                redirect.setCalledNumberId(data.Number);
                redirect.setType(type);
                redirect.setDestinationType(RedirectSettingDestinationType.NUMBER);
                redirect.setTimeout(20);
                redirect.getMailboxes().add(Mailbox);
                Redirects.Add(redirect);
            }
        }

        public PbxUserData Data { get; }

        public int AccountId { get; }

        public string JabberId => Data.JabberId;

        /// <summary>The secret a client logs in with: hex SHA-256 of "loginId:password" (the product's PasswordEncryption rule).</summary>
        internal string Secret => Sha256Hex(Data.LoginId + ":" + Data.Password);

        public string FirstName => Data.Name.Split(' ')[0];

        public string FamilyName => Data.Name.Contains(' ') ? Data.Name[(Data.Name.IndexOf(' ') + 1)..] : string.Empty;

        public byte[] Avatar { get; set; }

        /// <summary>The function key set as the REST API keeps it; null until set: then a busy lamp field per other user.</summary>
        public List<JObject> FunctionKeys { get; set; }

        /// <summary>The phones the function key set is on.</summary>
        public HashSet<string> FunctionKeyPhones { get; } = new();

        public string DeskPhoneId => $"SIP/{Data.Number}";

        public string SoftPhoneId { get; set; }

        /// <summary>The SIP user of the soft phone, as registerSipPhone hands it out.</summary>
        public string SipUserId => $"{Data.LoginId}.WinClient";

        /// <summary>The soft phone registered at the registrar, null when none is.</summary>
        public SoftPhone SoftPhone { get; set; }

        public string PrimaryPhoneId { get; set; }

        public string DisplayNumberId { get; set; }

        public bool CallWaiting { get; set; } = true;

        public bool DoNotDisturb { get; set; }

        public string PresenceMessage { get; set; } = string.Empty;

        public Mailbox Mailbox => Bean.Mailbox($"mbx{Data.Number}", Data.Name);

        public List<RedirectSetting> Redirects { get; } = new();

        public List<CallListEntry> CallList { get; } = new();

        public List<VoicemailListEntry> Voicemails { get; } = new();

        public List<FaxListEntry> Faxes { get; } = new();

        public List<MonitorListEntry> Recordings { get; } = new();

        public List<FmcPhone> FmcPhones { get; } = new();

        public HashSet<string> LoggedOnGroups { get; } = new();

        internal static string Sha256Hex(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
