// Stand-in for the PBX: the chat side of a session, as the Smack replacement speaks it. Presence goes to every other
// user's available sessions (the roster is all users of the PBX); the server answers the roster, carbons and archive
// requests; messages, IQs to other resources and everything to a chat room are routed by the state (PbxState.Chat).
using System;
using System.Linq;
using System.Xml.Linq;

namespace PbxStandIn
{
    public sealed partial class PbxSession
    {
        private static readonly XNamespace RosterNamespace = "jabber:iq:roster";
        private static readonly XNamespace Carbons = "urn:xmpp:carbons:2";

        /// <summary>The session's address, user@domain/resource.</summary>
        internal string FullJid => $"{User.JabberId}/{Resource}";

        /// <summary>The last available presence; null before the first and after unavailable (UCI sessions send none).</summary>
        internal XElement ChatPresence { get; private set; }

        /// <summary>Whether the session asked for copies of the chat messages of its user's other sessions.</summary>
        internal bool CarbonsEnabled { get; private set; }

        /// <summary>Sends a stanza; a session that is going away misses it.</summary>
        internal void Send(XElement stanza)
        {
            try
            {
                _stream.Write(stanza);
            }
            catch (Exception)
            {
                // the session is closing
            }
        }

        private void HandleChatStanza(XElement stanza)
        {
            var to = (string)stanza.Attribute("to");
            stanza.SetAttributeValue("from", FullJid);
            lock (_state)
            {
                if (PbxState.IsRoom(to))
                {
                    _state.RoomStanza(this, stanza, to);
                }
                else if (stanza.Name.LocalName == "message")
                {
                    _state.RouteMessage(this, stanza, to);
                }
                else if (stanza.Name.LocalName == "presence" && to is null)
                {
                    BroadcastPresence(stanza);
                }
                else if (stanza.Name.LocalName == "iq" && (to is null || to == User.JabberId || to == _state.Host))
                {
                    AnswerIq(stanza);
                }
                else if (stanza.Name.LocalName == "iq")
                {
                    _state.RouteIq(this, stanza, to);
                }
            }
        }

        /// <summary>The session ends: its contacts see it go and it leaves its rooms.</summary>
        private void EndChat()
        {
            lock (_state)
            {
                if (ChatPresence is not null)
                {
                    BroadcastPresence(new XElement("presence", new XAttribute("from", FullJid), new XAttribute("type", "unavailable")));
                }

                _state.LeaveRooms(this);
            }
        }

        private void BroadcastPresence(XElement presence)
        {
            var type = (string)presence.Attribute("type");
            if (type is not (null or "unavailable"))
            {
                return; // subscriptions: the roster is fixed
            }

            var others = _state.ChatSessions().Where(s => s != this).ToList();
            others.ForEach(other => other.Send(presence));
            if (type is null && ChatPresence is null)
            {
                others.ForEach(other => Send(other.ChatPresence));
            }

            ChatPresence = type is null ? presence : null;
            _state.RaiseUserState(User);
        }

        private void AnswerIq(XElement iq)
        {
            if ((string)iq.Attribute("type") is not ("get" or "set"))
            {
                return;
            }

            var request = iq.Elements().FirstOrDefault();
            XElement child = null;
            if (request?.Name == RosterNamespace + "query")
            {
                // A roster set gets the whole roster back here and changes nothing, whereas an
                // XMPP server stores the change, answers the set with an empty result and pushes
                // the change to the user's sessions.
                child = new XElement(RosterNamespace + "query", _state.Users.Where(u => u != User).Select(u => new XElement(RosterNamespace + "item",
                    new XAttribute("jid", u.JabberId), new XAttribute("name", u.Data.Name), new XAttribute("subscription", "both"),
                    _state.Data.Groups.Where(g => g.Members.Contains(u.Data.LoginId)).Select(g => new XElement(RosterNamespace + "group", g.Name)))));
            }
            else if (request?.Name.Namespace == Carbons)
            {
                CarbonsEnabled = request.Name.LocalName == "enable";
            }
            else if (request?.Name == PbxState.Archive + "list")
            {
                child = _state.ArchiveList(User, request);
            }
            else if (request?.Name == PbxState.Archive + "retrieve" && _state.ArchiveRetrieve(User, request) is { } collection)
            {
                child = collection;
            }
            else
            {
                Send(PbxState.ErrorAnswer(iq, request?.Name == PbxState.Archive + "retrieve" ? "item-not-found" : "service-unavailable"));
                return;
            }

            Send(new XElement("iq", new XAttribute("type", "result"), new XAttribute("id", (string)iq.Attribute("id") ?? string.Empty),
                new XAttribute("to", FullJid), child));
        }
    }
}
