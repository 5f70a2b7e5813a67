// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.disco.packet
{
    /// <summary>The answer to a service discovery (disco#info) request.</summary>
    public sealed class DiscoverInfo : IQ
    {
        internal DiscoverInfo()
        {
        }
    }
}
