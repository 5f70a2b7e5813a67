// Stand-in for the PBX: what the stand-in knows at start, read from users.json or set up by a test.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PbxStandIn
{
    /// <summary>The configured users, groups, queues, modules and contacts, and the line settings.</summary>
    public class PbxData
    {
        public string CountryCode { get; set; } = "49";
        public string AreaCode { get; set; } = string.Empty;
        public string ExternalPrefix { get; set; } = "0";
        public List<PbxUserData> Users { get; set; } = new();
        public List<PbxGroupData> Groups { get; set; } = new();
        public List<PbxQueueData> Queues { get; set; } = new();
        public List<PbxModuleData> Modules { get; set; } = new();
        public List<PbxContactData> Contacts { get; set; } = new();

        public static PbxData Load(string path) => JsonConvert.DeserializeObject<PbxData>(File.ReadAllText(path));
    }

    public class PbxUserData
    {
        public string LoginId { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string JabberId { get; set; }
        public string Email { get; set; }

        /// <summary>Granted permissions; when left out, every feature permission of the client.</summary>
        public List<string> Permissions { get; set; }
        public bool PasswordChangeRequired { get; set; }
    }

    public class PbxGroupData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public List<string> Members { get; set; } = new();
    }

    public class PbxQueueData
    {
        public int AccountId { get; set; }
        public string Name { get; set; }

        /// <summary>The number callers dial to wait in the queue.</summary>
        public string Number { get; set; }
        public List<string> Members { get; set; } = new();
    }

    public class PbxModuleData
    {
        public string InstanceUUID { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>An address book contact: its tags (folders such as "folder/all") and its attribute values by name.</summary>
    public class PbxContactData
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; } = new();
        public Dictionary<string, string> Values { get; set; } = new();
    }
}
