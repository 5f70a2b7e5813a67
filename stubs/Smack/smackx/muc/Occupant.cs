// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jxmpp.jid;

namespace org.jivesoftware.smackx.muc
{
    public sealed class Occupant
    {
        private readonly Jid _jid;

        internal Occupant(Jid jid) => _jid = jid;

        /// <summary>The occupant's real address, where the room tells it.</summary>
        public Jid getJid() => _jid;
    }
}
