// Stand-in for the PBX: the group chat service (XEP-0045) at chatrooms.<domain>, as the Smack replacement uses it. A room
// is made by the first to enter it, who owns it; it lives on empty only when its configuration made it persistent. The
// room tells every occupant's real address, keeps its subject and messages, and sends them to whoever enters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PbxStandIn
{
    public partial class PbxState
    {
        private static readonly XNamespace Muc = "http://jabber.org/protocol/muc";
        private static readonly XNamespace MucUser = "http://jabber.org/protocol/muc#user";
        private static readonly XNamespace MucOwner = "http://jabber.org/protocol/muc#owner";
        private static readonly XNamespace DiscoInfo = "http://jabber.org/protocol/disco#info";
        private static readonly XNamespace DataForm = "jabber:x:data";
        private static readonly XNamespace Delay = "jabber:x:delay";

        /// <summary>The fields of the room configuration form, with their type.</summary>
        private static readonly (string Var, string Type)[] RoomConfiguration =
        {
            ("muc#roomconfig_roomdesc", "text-single"), ("muc#roomconfig_changesubject", "boolean"), ("muc#roomconfig_persistentroom", "boolean"),
            ("muc#roomconfig_allowinvites", "boolean"), ("muc#roomconfig_maxusers", "list-single"), ("muc#roomconfig_publicroom", "boolean"),
        };

        private readonly Dictionary<string, ChatRoom> _rooms = new(StringComparer.OrdinalIgnoreCase);

        internal static bool IsRoom(string jid) => jid?.Split('/')[0].Split('@') is [_, var domain] && domain.StartsWith("chatrooms.", StringComparison.OrdinalIgnoreCase);

        internal void RoomStanza(PbxSession session, XElement stanza, string to)
        {
            var roomJid = to.Split('/')[0];
            var nick = to.Contains('/') ? to[(to.IndexOf('/') + 1)..] : null;
            _rooms.TryGetValue(roomJid, out var room);
            switch (stanza.Name.LocalName)
            {
                case "presence" when (string)stanza.Attribute("type") == "unavailable":
                    if (room is not null)
                    {
                        Leave(room, session, true);
                    }

                    break;
                case "presence" when nick is not null:
                    // Messages to a room that does not exist, and groupchat messages from a
                    // session that is not in the room, are dropped with no answer; XEP-0045
                    // answers the sender of such messages with an error.
                    Enter(session, room ?? (_rooms[roomJid] = new ChatRoom(roomJid, session.User)), nick, stanza, room is null);
                    break;
                case "message" when room is not null:
                    RoomMessage(session, room, stanza);
                    break;
                case "iq" when (string)stanza.Attribute("type") is "get" or "set":
                    session.Send(RoomIq(room, stanza));
                    break;
            }
        }

        internal void LeaveRooms(PbxSession session)
        {
            foreach (var room in _rooms.Values.Where(r => r.Occupants.ContainsValue(session)).ToList())
            {
                Leave(room, session, false);
            }
        }

        private void Enter(PbxSession session, ChatRoom room, string nick, XElement presence, bool created)
        {
            foreach (var (otherNick, other) in room.Occupants.Where(o => o.Key != nick))
            {
                session.Send(OccupantPresence(room, otherNick, other, session));
                other.Send(OccupantPresence(room, nick, session, other));
            }

            // A nickname already held by another session is handed to the newcomer silently;
            // XEP-0045 refuses such an entry with a conflict error.
            room.Occupants[nick] = session;
            // The new room can be used at once; XEP-0045 keeps a room that status 201 reports as
            // new locked until its owner configures it.
            session.Send(OccupantPresence(room, nick, session, session, created ? new[] { "110", "201" } : new[] { "110" }));
            var history = presence.Descendants(Muc + "history").FirstOrDefault();
            // Of the history request only since and maxstanzas are applied; maxchars and seconds
            // are ignored.
            var since = (DateTime?)history?.Attribute("since") ?? DateTime.MinValue;
            foreach (var (time, message) in room.History.Where(h => h.Time >= since.ToUniversalTime()).TakeLast((int?)history?.Attribute("maxstanzas") ?? int.MaxValue))
            {
                session.Send(Addressed(message, session,
                    new XElement(Delay + "x", new XAttribute("stamp", time.ToString("yyyyMMddTHH:mm:ss")), new XAttribute("from", room.Jid))));
            }

            if (room.Subject is not null)
            {
                session.Send(new XElement("message", new XAttribute("from", $"{room.Jid}/{room.SubjectBy}"), new XAttribute("to", session.FullJid),
                    new XAttribute("type", "groupchat"), new XElement("subject", room.Subject)));
            }
        }

        private void Leave(ChatRoom room, PbxSession session, bool tellLeaver)
        {
            foreach (var nick in room.Occupants.Where(o => o.Value == session).Select(o => o.Key).ToList())
            {
                room.Occupants.Remove(nick);
                if (tellLeaver)
                {
                    session.Send(OccupantPresence(room, nick, session, session, new[] { "110" }, "unavailable"));
                }

                foreach (var other in room.Occupants.Values)
                {
                    other.Send(OccupantPresence(room, nick, session, other, type: "unavailable"));
                }
            }

            if (room.Occupants.Count == 0 && !room.Persistent)
            {
                _rooms.Remove(room.Jid);
            }
        }

        private void RoomMessage(PbxSession session, ChatRoom room, XElement message)
        {
            var ns = message.Name.Namespace;
            if (message.Element(MucUser + "x")?.Element(MucUser + "invite") is { } invite)
            {
                foreach (var invitee in ChatSessions().Where(s => s.User == UserByJid((string)invite.Attribute("to"))))
                {
                    invitee.Send(new XElement("message", new XAttribute("from", room.Jid), new XAttribute("to", invitee.FullJid), new XElement(MucUser + "x",
                        new XElement(MucUser + "invite", new XAttribute("from", session.FullJid), new XElement(MucUser + "reason", (string)invite.Element(MucUser + "reason"))))));
                }

                return;
            }

            var nick = room.Occupants.FirstOrDefault(o => o.Value == session).Key;
            if (nick is null || (string)message.Attribute("type") != "groupchat")
            {
                return;
            }

            message.SetAttributeValue("from", $"{room.Jid}/{nick}");
            if (message.Element(ns + "subject") is { } subject && message.Element(ns + "body") is null)
            {
                (room.Subject, room.SubjectBy) = (subject.Value, nick);
            }
            else if (message.Element(ns + "body") is not null)
            {
                room.History.Add((DateTime.UtcNow, new XElement(message)));
            }

            foreach (var occupant in room.Occupants.Values)
            {
                occupant.Send(Addressed(message, occupant));
            }
        }

        private XElement RoomIq(ChatRoom room, XElement iq)
        {
            var query = iq.Elements().FirstOrDefault();
            // Any sender, whether in the room or not, may configure or destroy the room here;
            // XEP-0045 allows this only to the owner.
            if (room is null || query is null || (query.Name != DiscoInfo + "query" && query.Name != MucOwner + "query"))
            {
                return ErrorAnswer(iq, room is null ? "item-not-found" : "service-unavailable");
            }

            XElement child = null;
            if (query.Name == DiscoInfo + "query")
            {
                child = new XElement(DiscoInfo + "query", new XElement(DiscoInfo + "identity", new XAttribute("category", "conference"),
                    new XAttribute("type", "text"), new XAttribute("name", room.Jid)), new XElement(DiscoInfo + "feature", new XAttribute("var", Muc.NamespaceName)));
            }
            else if ((string)iq.Attribute("type") == "get")
            {
                // The form gives no current values, and a submitted form changes only persistence;
                // its other fields are ignored.
                child = new XElement(MucOwner + "query", new XElement(DataForm + "x", new XAttribute("type", "form"),
                    RoomConfiguration.Select(f => new XElement(DataForm + "field", new XAttribute("var", f.Var), new XAttribute("type", f.Type)))));
            }
            else if (query.Element(MucOwner + "destroy") is { } destroy)
            {
                foreach (var (nick, occupant) in room.Occupants)
                {
                    occupant.Send(OccupantPresence(room, nick, occupant, occupant, type: "unavailable", destroy: new XElement(MucUser + "destroy", destroy.Attributes(), destroy.Nodes())));
                }

                _rooms.Remove(room.Jid);
            }
            else if (query.Descendants(DataForm + "field").FirstOrDefault(f => (string)f.Attribute("var") == "muc#roomconfig_persistentroom") is { } persistent)
            {
                room.Persistent = (string)persistent.Element(DataForm + "value") is "1" or "true";
            }

            return new XElement("iq", new XAttribute("type", "result"), new XAttribute("id", (string)iq.Attribute("id") ?? string.Empty),
                new XAttribute("from", room.Jid), new XAttribute("to", (string)iq.Attribute("from")), child);
        }

        /// <summary>A copy of the stanza to the session, with more content.</summary>
        private static XElement Addressed(XElement stanza, PbxSession to, params object[] content)
        {
            var copy = new XElement(stanza);
            copy.SetAttributeValue("to", to.FullJid);
            copy.Add(content);
            return copy;
        }

        /// <summary>An occupant's presence as the room sends it to another (or the same) occupant.</summary>
        private static XElement OccupantPresence(ChatRoom room, string nick, PbxSession occupant, PbxSession to, string[] statusCodes = null,
            string type = null, XElement destroy = null) =>
            new("presence", new XAttribute("from", $"{room.Jid}/{nick}"), new XAttribute("to", to.FullJid), type is null ? null : new XAttribute("type", type),
                new XElement(MucUser + "x",
                    new XElement(MucUser + "item", new XAttribute("jid", occupant.FullJid), new XAttribute("affiliation", occupant.User == room.Owner ? "owner" : "none"),
                        new XAttribute("role", type is null ? (occupant.User == room.Owner ? "moderator" : "participant") : "none")),
                    statusCodes?.Select(code => new XElement(MucUser + "status", new XAttribute("code", code))), destroy));

        private sealed class ChatRoom
        {
            public ChatRoom(string jid, PbxUser owner)
            {
                Jid = jid;
                Owner = owner;
            }

            public string Jid { get; }

            public PbxUser Owner { get; }

            public bool Persistent { get; set; }

            public string Subject { get; set; }

            public string SubjectBy { get; set; }

            /// <summary>The occupants by nickname.</summary>
            public Dictionary<string, PbxSession> Occupants { get; } = new();

            public List<(DateTime Time, XElement Message)> History { get; } = new();
        }
    }
}
