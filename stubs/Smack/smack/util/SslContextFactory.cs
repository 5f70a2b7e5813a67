// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using javax.net.ssl;

namespace org.jivesoftware.smack.util
{
    public interface SslContextFactory
    {
        SSLContext createSslContext();
    }
}
