// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// One group chat room (XEP-0045): entering and leaving with presence to room/nickname, the occupants as the room's
// presences tell them, groupchat messages and subject, invitations, and the owner's configuration form and destroy.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using java.util;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.muc.packet;
using org.jivesoftware.smackx.xdata.form;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using org.jxmpp.jid.parts;

namespace org.jivesoftware.smackx.muc
{
    public sealed class MultiUserChat
    {
        private static readonly XNamespace Muc = "http://jabber.org/protocol/muc";
        private static readonly XNamespace MucOwner = "http://jabber.org/protocol/muc#owner";

        private readonly XMPPConnection _connection;
        private readonly EntityBareJid _room;
        private readonly ConcurrentDictionary<EntityFullJid, Occupant> _occupants = new();
        private readonly ListenerList<MessageListener> _messageListeners = new();
        private readonly ListenerList<ParticipantStatusListener> _participantListeners = new();
        private readonly ListenerList<SubjectUpdatedListener> _subjectListeners = new();
        private TaskCompletionSource<XElement> _selfPresence;
        private Resourcepart _nickname;
        private volatile bool _joined;
        private string _subject;

        internal MultiUserChat(XMPPConnection connection, EntityBareJid room)
        {
            _connection = connection;
            _room = room;
        }

        public EntityBareJid getRoom() => _room;

        public bool isJoined() => _joined;

        public string getSubject() => _subject;

        public Occupant getOccupant(EntityFullJid user) => user is not null && _occupants.TryGetValue(user, out var occupant) ? occupant : null;

        /// <summary>The occupants' addresses in the room (room@service/nickname).</summary>
        public List getOccupants()
        {
            var occupants = new LinkedList();
            foreach (var occupant in _occupants.Keys)
            {
                occupants.add(occupant);
            }

            return occupants;
        }

        public MucEnterConfiguration.Builder getEnterConfigurationBuilder(Resourcepart nickname) => new(nickname);

        /// <summary>Creates the room and enters it as its owner; fails when the room exists already.</summary>
        public void create(Resourcepart nickname)
        {
            // This returns nothing. Smack's create returns a MucCreateConfigFormHandle for
            // configuring the newly created room.
            var presence = Enter(new MucEnterConfiguration.Builder(nickname).build());
            if (!presence.Descendants(MUCUser.Namespace + "status").Any(s => (string)s.Attribute("code") == "201"))
            {
                leave();
                throw new XMPPException("Creation failed because the requested room already exists");
            }
        }

        public void join(Resourcepart nickname, string password) => Enter(new MucEnterConfiguration.Builder(nickname, password).build());

        public void join(MucEnterConfiguration configuration) => Enter(configuration);

        public void leave()
        {
            // This sends the unavailable presence and returns at once without waiting. Smack's
            // leave waits for the presence the room reflects back and returns it.
            _joined = false;
            _occupants.Clear();
            if (_nickname is not null)
            {
                _connection.Send(new XElement("presence", new XAttribute("to", $"{_room}/{_nickname}"), new XAttribute("type", "unavailable")));
            }
        }

        public void destroy(string reason, EntityBareJid alternateJid)
        {
            _connection.SendIqRequest(OwnerIq("set", new XElement(MucOwner + "destroy", alternateJid is null ? null : new XAttribute("jid", alternateJid.toString()),
                new XElement(MucOwner + "reason", reason))));
            _joined = false;
            _occupants.Clear();
        }

        public Form getConfigurationForm() =>
            new(_connection.SendIqRequest(OwnerIq("get")).Descendants(Form.Namespace + "x").FirstOrDefault() ?? throw new XMPPException("The room sent no configuration form"));

        public void sendConfigurationForm(FillableForm form) => _connection.SendIqRequest(OwnerIq("set", form.ToSubmitForm()));

        /// <summary>
        /// The subject message is sent without waiting for the room's answer, so a refused change
        /// raises no error here. Smack's changeSubject waits for the reflected message and throws
        /// on an error reply.
        /// </summary>
        public void changeSubject(string subject) =>
            _connection.Send(new XElement("message", new XAttribute("to", _room.toString()), new XAttribute("type", "groupchat"), new XElement("subject", subject)));

        public void invite(EntityBareJid user, string reason) =>
            _connection.Send(new XElement("message", new XAttribute("to", _room.toString()), new XElement(MUCUser.Namespace + "x",
                new XElement(MUCUser.Namespace + "invite", new XAttribute("to", user.toString()), new XElement(MUCUser.Namespace + "reason", reason)))));

        /// <summary>Sends the message to the room and returns it as sent.</summary>
        public Message sendMessage(MessageBuilder messageBuilder)
        {
            var message = messageBuilder.to(_room).ofType(Message.Type.groupchat).build();
            _connection.sendStanza(message);
            return message;
        }

        public void addMessageListener(MessageListener listener) => _messageListeners.Add(listener);

        public bool removeMessageListener(MessageListener listener) => _messageListeners.Remove(listener);

        public bool addParticipantStatusListener(ParticipantStatusListener listener) => _participantListeners.Add(listener);

        public bool removeParticipantStatusListener(ParticipantStatusListener listener) => _participantListeners.Remove(listener);

        public void addSubjectUpdatedListener(SubjectUpdatedListener listener) => _subjectListeners.Add(listener);

        public bool removeSubjectUpdatedListener(SubjectUpdatedListener listener) => _subjectListeners.Remove(listener);

        public override string ToString() => $"MUC: {_room}";

        /// <summary>A stanza from the room, parsed and as received.</summary>
        internal void Process(Stanza stanza, XElement element)
        {
            if (stanza is Presence presence)
            {
                OnPresence(presence, element);
            }
            else if (stanza is Message message && message.MessageType == Message.Type.groupchat)
            {
                if (message.Subject is not null && message.getBody() is null)
                {
                    _subject = message.Subject;
                    _subjectListeners.Notify(listener => listener.subjectUpdated(message.Subject, message.getFrom().asEntityFullJidIfPossible()));
                }
                else if (message.getBody() is not null)
                {
                    _messageListeners.Notify(listener => listener.processMessage(message));
                }
            }
        }

        private XElement Enter(MucEnterConfiguration configuration)
        {
            var history = configuration.HistorySince is null && configuration.MaxStanzas is null ? null
                : new XElement(Muc + "history", configuration.HistorySince is { } since ? new XAttribute("since", since.ToString("yyyy-MM-ddTHH:mm:ssZ")) : null,
                    configuration.MaxStanzas is { } max ? new XAttribute("maxstanzas", max) : null);
            var selfPresence = new TaskCompletionSource<XElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            _selfPresence = selfPresence;
            _nickname = configuration.Nickname;
            _connection.Send(new XElement("presence", new XAttribute("to", $"{_room}/{_nickname}"),
                new XElement(Muc + "x", configuration.Password is null ? null : new XElement(Muc + "password", configuration.Password), history)));
            if (!selfPresence.Task.Wait(configuration.Timeout) || selfPresence.Task.Result is null)
            {
                throw new XMPPException($"No response received within reply timeout. Timeout was {configuration.Timeout.TotalMilliseconds}ms");
            }

            var presence = selfPresence.Task.Result;
            return (string)presence.Attribute("type") == "error" ? throw XMPPException.XMPPErrorException.From(presence) : presence;
        }

        private void OnPresence(Presence presence, XElement element)
        {
            var user = element.Element(MUCUser.Namespace + "x");
            if (presence.getFrom().asEntityFullJidIfPossible() is not { } from)
            {
                return;
            }

            // Participant listeners only ever get joined and left here. A kick, a ban or a
            // nickname change arrives as an unavailable presence and is reported as left, and role
            // or affiliation changes are not reported at all. Smack's ParticipantStatusListener
            // has a separate callback for each of these cases.
            var isSelf = user?.Elements(MUCUser.Namespace + "status").Any(s => (string)s.Attribute("code") == "110") == true
                || from.getResourceOrEmpty().toString() == _nickname?.toString();
            if (presence.getType() == Presence.Type.error)
            {
                _selfPresence?.TrySetResult(element);
            }
            else if (presence.getType() == Presence.Type.unavailable)
            {
                _occupants.TryRemove(from, out _);
                if (isSelf)
                {
                    _joined = false;
                    _occupants.Clear();
                }
                else if (_joined)
                {
                    _participantListeners.Notify(listener => listener.left(from));
                }
            }
            else
            {
                var realJid = (string)user?.Element(MUCUser.Namespace + "item")?.Attribute("jid");
                // An occupant's entry keeps the data from its first presence, so later presences
                // never update its real address. Smack keeps each occupant's latest presence.
                var isNew = _occupants.TryAdd(from, new Occupant(realJid is null ? null : JidCreate.from(realJid)));
                if (isSelf)
                {
                    _joined = true;
                    _selfPresence?.TrySetResult(element);
                }
                else if (isNew && _joined)
                {
                    _participantListeners.Notify(listener => listener.joined(from));
                }
            }
        }

        private XElement OwnerIq(string type, XElement content = null) =>
            new("iq", new XAttribute("type", type), new XAttribute("to", _room.toString()), new XElement(MucOwner + "query", content));
    }
}
