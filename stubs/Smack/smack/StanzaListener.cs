// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack
{
    public interface StanzaListener
    {
        void processStanza(Stanza stanza);
    }
}
