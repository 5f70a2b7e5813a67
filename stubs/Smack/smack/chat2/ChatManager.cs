// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// One-to-one chats: the chat messages with a body go to the incoming listeners, with the chat of their sender.
using System.Collections.Concurrent;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;

namespace org.jivesoftware.smack.chat2
{
    public sealed class ChatManager
    {
        private readonly XMPPConnection _connection;
        private readonly ConcurrentDictionary<EntityBareJid, Chat> _chats = new();
        private readonly ListenerList<IncomingChatMessageListener> _incomingListeners = new();
        private readonly ListenerList<OutgoingChatMessageListener> _outgoingListeners = new();

        private ChatManager(XMPPConnection connection)
        {
            _connection = connection;
            connection.StanzaReceived += (stanza, _) => OnMessage(stanza as Message);
        }

        public static ChatManager getInstanceFor(XMPPConnection connection) => connection.GetManager(() => new ChatManager(connection));

        public bool addIncomingListener(IncomingChatMessageListener listener) => _incomingListeners.Add(listener);

        public bool removeIncomingListener(IncomingChatMessageListener listener) => _incomingListeners.Remove(listener);

        public bool addOutgoingListener(OutgoingChatMessageListener listener) => _outgoingListeners.Add(listener);

        public bool removeOutgoingListener(OutgoingChatMessageListener listener) => _outgoingListeners.Remove(listener);

        public Chat chatWith(EntityBareJid jid) => _chats.GetOrAdd(jid, _ => new Chat(this, jid));

        internal void Send(Chat chat, EntityBareJid jid, Message message)
        {
            _outgoingListeners.Notify(listener => listener.newOutgoingMessage(jid, new MessageBuilder(message), chat));
            _connection.sendStanza(message);
        }

        private void OnMessage(Message message)
        {
            // Only messages that carry a body reach the incoming listeners. Smack also lets
            // through chat or normal messages that have only an XHTML-IM element, and it keeps the
            // sender's full address as the chat's locked resource, which this stub does not keep.
            if (message?.getBody() is null || (message.MessageType != Message.Type.chat && message.MessageType != Message.Type.normal)
                || message.getFrom()?.asBareJid().asEntityBareJidIfPossible() is not { } from)
            {
                return;
            }

            var chat = chatWith(from);
            _incomingListeners.Notify(listener => listener.newIncomingMessage(from, message, chat));
        }
    }

    public sealed class Chat
    {
        private readonly ChatManager _manager;
        private readonly EntityBareJid _jid;

        internal Chat(ChatManager manager, EntityBareJid jid)
        {
            _manager = manager;
            _jid = jid;
        }

        /// <summary>Sends the message as a chat message, to the chat's address unless it names one.</summary>
        public void send(Message message)
        {
            // An address already set on the message is kept. Smack always sets the recipient to
            // the locked resource, or to the chat's bare address where none is locked.
            if (message.getTo() is null)
            {
                message.setTo(_jid);
            }

            // Smack throws IllegalArgumentException for any type other than normal or chat. Here
            // other types are sent unchanged, and normal is switched to chat.
            if (message.MessageType == Message.Type.normal)
            {
                message.MessageType = Message.Type.chat;
            }

            _manager.Send(this, _jid, message);
        }
    }

    public interface IncomingChatMessageListener
    {
        void newIncomingMessage(EntityBareJid from, Message message, Chat chat);
    }

    public interface OutgoingChatMessageListener
    {
        void newOutgoingMessage(EntityBareJid to, MessageBuilder messageBuilder, Chat chat);
    }
}
