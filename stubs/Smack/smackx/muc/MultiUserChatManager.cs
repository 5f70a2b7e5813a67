// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The group chats of a connection (XEP-0045): invitations go to the invitation listeners, the stanzas of a room to its
// MultiUserChat.
using System.Collections.Concurrent;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.muc.packet;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;

namespace org.jivesoftware.smackx.muc
{
    public sealed class MultiUserChatManager
    {
        private readonly XMPPConnection _connection;
        private readonly ConcurrentDictionary<EntityBareJid, MultiUserChat> _chats = new();
        private readonly ListenerList<InvitationListener> _invitationListeners = new();

        private MultiUserChatManager(XMPPConnection connection)
        {
            _connection = connection;
            connection.StanzaReceived += OnStanza;
        }

        public static MultiUserChatManager getInstanceFor(XMPPConnection connection) => connection.GetManager(() => new MultiUserChatManager(connection));

        public MultiUserChat getMultiUserChat(EntityBareJid room) => _chats.GetOrAdd(room, _ => new MultiUserChat(_connection, room));

        public void addInvitationListener(InvitationListener listener) => _invitationListeners.Add(listener);

        public void removeInvitationListener(InvitationListener listener) => _invitationListeners.Remove(listener);

        private void OnStanza(Stanza stanza, XElement element)
        {
            if (stanza.getFrom()?.asBareJid().asEntityBareJidIfPossible() is not { } room)
            {
                return;
            }

            var user = element.Element(MUCUser.Namespace + "x");
            // Unlike Smack, which ignores an invite carried in a message of type error, this stub
            // does not check the message type before treating the message as an invitation.
            if (stanza is Message message && user?.Element(MUCUser.Namespace + "invite") is { } invite)
            {
                var chat = getMultiUserChat(room);
                var inviter = (EntityJid)JidCreate.from((string)invite.Attribute("from"));
                var reason = (string)invite.Element(MUCUser.Namespace + "reason");
                var password = (string)user.Element(MUCUser.Namespace + "password");
                // The last argument is a new, empty MUCUser.Invite that carries none of the
                // invite's data, whereas Smack passes the invite it parsed from the message.
                _invitationListeners.Notify(listener =>
                    listener.invitationReceived(_connection, chat, inviter, reason, password, message, new MUCUser.Invite()));
            }
            else if (_chats.TryGetValue(room, out var chat))
            {
                chat.Process(stanza, element);
            }
        }
    }

    public interface InvitationListener
    {
        void invitationReceived(XMPPConnection connection, MultiUserChat room, EntityJid inviter, string reason, string password,
            Message message, MUCUser.Invite invitation);
    }

    public interface MessageListener
    {
        void processMessage(Message message);
    }

    public interface ParticipantStatusListener
    {
        void joined(EntityFullJid participant);

        void left(EntityFullJid participant);
    }

    public interface SubjectUpdatedListener
    {
        void subjectUpdated(string subject, EntityFullJid from);
    }
}
