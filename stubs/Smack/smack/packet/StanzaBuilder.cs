// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jivesoftware.smack.packet.id;
using org.jxmpp.jid;

namespace org.jivesoftware.smack.packet
{
    public static class StanzaBuilder
    {
        public static MessageBuilder buildMessage(string stanzaId)
        {
            var message = new Message();
            message.setStanzaId(stanzaId);
            return new MessageBuilder(message);
        }

        public static PresenceBuilder buildPresence() => buildPresence(StandardStanzaIdSource.Default.getNewStanzaId());

        public static PresenceBuilder buildPresence(string stanzaId)
        {
            var presence = new Presence();
            presence.setStanzaId(stanzaId);
            return new PresenceBuilder(presence);
        }
    }

    public sealed class MessageBuilder
    {
        private readonly Message _message;

        internal MessageBuilder(Message message) => _message = message;

        public MessageBuilder ofType(Message.Type type) => Set(() => _message.MessageType = type);

        public MessageBuilder setBody(string body) => Set(() => _message.Body = body);

        public MessageBuilder setThread(string thread) => Set(() => _message.Thread = thread);

        /// <summary>
        /// Internal here, whereas Smack's StanzaBuilder.to is public to every caller.
        /// </summary>
        internal MessageBuilder to(Jid to) => Set(() => _message.setTo(to));

        public Message build() => _message.Copy();

        private MessageBuilder Set(System.Action set)
        {
            set();
            return this;
        }
    }

    public sealed class PresenceBuilder
    {
        private readonly Presence _presence;

        internal PresenceBuilder(Presence presence) => _presence = presence;

        public PresenceBuilder ofType(Presence.Type type) => Set(() => _presence.PresenceType = type);

        public PresenceBuilder setMode(Presence.Mode mode) => Set(() => _presence.PresenceMode = mode);

        public PresenceBuilder setPriority(int priority) => Set(() => _presence.Priority = priority);

        public PresenceBuilder setStatus(string status) => Set(() => _presence.Status = status);

        public PresenceBuilder from(Jid from) => Set(() => _presence.setFrom(from));

        public Presence build() => _presence.Copy();

        private PresenceBuilder Set(System.Action set)
        {
            set();
            return this;
        }
    }
}
