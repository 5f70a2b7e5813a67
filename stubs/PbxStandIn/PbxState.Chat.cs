// Stand-in for the PBX: chat between logged-in users. Messages go to the resource they name or else to all available
// sessions of the user, with copies (carbons, XEP-0280) to the user's other sessions that asked for them; IQs go to the
// resource they name (file transfer offers and streams). Every chat message with a body is archived for both users, in
// collections of one conversation each, which the archive requests (XEP-0136 list and retrieve) page through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using de.cyteren.integration.uci.v30.client.transport.xmpp;

namespace PbxStandIn
{
    public partial class PbxState
    {
        internal static readonly XNamespace Archive = "urn:xmpp:archive";
        private static readonly XNamespace Rsm = "http://jabber.org/protocol/rsm";
        private static readonly XNamespace Carbons = "urn:xmpp:carbons:2";
        private static readonly XNamespace Forward = "urn:xmpp:forward:0";

        /// <summary>A conversation ends when nothing was said for this long; the next message starts a new collection.</summary>
        private static readonly TimeSpan ConversationPause = TimeSpan.FromMinutes(10);

        private readonly List<ArchiveCollection> _archive = new();

        internal IEnumerable<PbxSession> ChatSessions() => _sessions.Where(s => s.ChatPresence is not null).ToList();

        internal PbxUser UserByJid(string jid) => Users.FirstOrDefault(u => string.Equals(u.JabberId, jid?.Split('/')[0], StringComparison.OrdinalIgnoreCase));

        internal void RouteMessage(PbxSession sender, XElement message, string to)
        {
            if (UserByJid(to) is not { } recipient)
            {
                return;
            }

            var addressed = _sessions.FirstOrDefault(s => s.User == recipient && s.FullJid == to);
            var receivers = addressed is not null ? new List<PbxSession> { addressed } : ChatSessions().Where(s => s.User == recipient).ToList();
            receivers.ForEach(r => r.Send(message));
            var body = (string)message.Element(message.Name.Namespace + "body");
            if ((string)message.Attribute("type") != "chat" || body is null)
            {
                return;
            }

            foreach (var session in ChatSessions().Where(s => s.CarbonsEnabled && !receivers.Contains(s) && s != sender))
            {
                var direction = session.User == recipient ? "received" : session.User == sender.User ? "sent" : null;
                if (direction is not null)
                {
                    session.Send(new XElement("message", new XAttribute("from", session.User.JabberId), new XAttribute("to", session.FullJid),
                        new XElement(Carbons + direction, new XElement(Forward + "forwarded", new XElement(message)))));
                }
            }

            var now = DateTime.UtcNow;
            var id = (string)message.Attribute("id");
            Archived(sender.User, recipient.JabberId).Add(new ArchivedMessage(now, true, body, id));
            Archived(recipient, sender.User.JabberId).Add(new ArchivedMessage(now, false, body, id));
        }

        /// <summary>A message one user sent to another before (a PBX with a history, for tests): archived for both.</summary>
        public void ArchiveMessage(string fromLoginId, string toLoginId, string body)
        {
            lock (this)
            {
                var (from, to) = (FindUser(fromLoginId), FindUser(toLoginId));
                var id = Guid.NewGuid().ToString("N");
                Archived(from, to.JabberId).Add(new ArchivedMessage(DateTime.UtcNow, true, body, id));
                Archived(to, from.JabberId).Add(new ArchivedMessage(DateTime.UtcNow, false, body, id));
            }
        }

        internal void RouteIq(PbxSession sender, XElement iq, string to)
        {
            if (_sessions.FirstOrDefault(s => s.User is not null && s.FullJid == to) is { } addressed)
            {
                addressed.Send(iq);
            }
            else if ((string)iq.Attribute("type") is "get" or "set")
            {
                sender.Send(ErrorAnswer(iq, "service-unavailable"));
            }
        }

        /// <summary>The error answer to an IQ get or set.</summary>
        internal static XElement ErrorAnswer(XElement iq, string condition) =>
            new("iq", new XAttribute("type", "error"), new XAttribute("id", (string)iq.Attribute("id") ?? string.Empty),
                new XAttribute("to", (string)iq.Attribute("from")), (string)iq.Attribute("to") is { } from ? new XAttribute("from", from) : null,
                new XElement("error", new XAttribute("type", "cancel"), new XElement(XmppStream.Stanzas + condition)));

        /// <summary>The user's collections that start in the asked time span, a page of them as RSM asks.</summary>
        internal XElement ArchiveList(PbxUser owner, XElement list)
        {
            var with = (string)list.Attribute("with");
            var start = Time((string)list.Attribute("start")) ?? DateTime.MinValue;
            var end = Time((string)list.Attribute("end")) ?? DateTime.MaxValue;
            var collections = _archive.Where(c => c.Owner == owner && (with is null || c.With == with) && c.Start >= start && c.Start <= end).ToList();
            return new XElement(Archive + "list",
                Page(collections, list, out var set).Select(c => new XElement(Archive + "chat", new XAttribute("with", c.With), new XAttribute("start", c.StartText))), set);
        }

        /// <summary>A page of the messages of one of the user's collections, or null when there is no such collection.</summary>
        internal XElement ArchiveRetrieve(PbxUser owner, XElement retrieve)
        {
            var collection = _archive.FirstOrDefault(c => c.Owner == owner && c.With == (string)retrieve.Attribute("with") && c.StartText == (string)retrieve.Attribute("start"));
            return collection is null ? null : new XElement(Archive + "chat", new XAttribute("with", collection.With), new XAttribute("start", collection.StartText),
                Page(collection.Messages, retrieve, out var set).Select(m => new XElement(Archive + (m.Outbound ? "to" : "from"),
                    new XAttribute("secs", (int)(m.Time - collection.Start).TotalSeconds),
                    new XElement(Archive + "body", m.Body), new XElement(Archive + "messageid", m.Id))), set);
        }

        private List<ArchivedMessage> Archived(PbxUser owner, string with)
        {
            var collection = _archive.LastOrDefault(c => c.Owner == owner && c.With == with);
            if (collection is null || DateTime.UtcNow - collection.Messages[^1].Time > ConversationPause)
            {
                _archive.Add(collection = new ArchiveCollection(owner, with, DateTime.UtcNow));
            }

            return collection.Messages;
        }

        /// <summary>The items from the RSM index on, at most max of them, and the set element that describes the page.</summary>
        private static List<T> Page<T>(List<T> items, XElement request, out XElement set)
        {
            var rsm = request.Element(Rsm + "set");
            var index = (int?)rsm?.Element(Rsm + "index") ?? 0;
            var page = items.Skip(index).Take((int?)rsm?.Element(Rsm + "max") ?? items.Count).ToList();
            set = new XElement(Rsm + "set", page.Count == 0 ? null : new object[]
            {
                new XElement(Rsm + "first", new XAttribute("index", index), index), new XElement(Rsm + "last", index + page.Count - 1),
            }, new XElement(Rsm + "count", items.Count));
            return page;
        }

        private static DateTime? Time(string text) =>
            text is null ? null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        private sealed record ArchivedMessage(DateTime Time, bool Outbound, string Body, string Id);

        private sealed class ArchiveCollection
        {
            public ArchiveCollection(PbxUser owner, string with, DateTime start)
            {
                Owner = owner;
                With = with;
                Start = start;
            }

            public PbxUser Owner { get; }

            public string With { get; }

            public DateTime Start { get; }

            public string StartText => Start.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

            public List<ArchivedMessage> Messages { get; } = new();
        }
    }
}
