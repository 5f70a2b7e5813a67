// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack.filter
{
    public interface StanzaFilter
    {
        bool accept(Stanza stanza);

        bool test(object stanza);
    }
}
