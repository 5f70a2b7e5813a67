// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The settings of a connection. TLS is not used towards the PBX stand-in on loopback: the TLS settings are kept only.
using javax.net.ssl;
using org.jivesoftware.smack.util;

namespace org.jivesoftware.smack
{
    public abstract class ConnectionConfiguration
    {
        internal string Host { get; set; }

        internal int Port { get; set; } = 5222;

        internal string XmppDomain { get; set; }

        internal string Resource { get; set; }

        internal string Username { get; set; }

        internal string Password { get; set; }

        internal SecurityMode Security { get; set; } = SecurityMode.required;

        internal SslContextFactory SslContextFactory { get; set; }

        internal X509TrustManager TrustManager { get; set; }

        internal HostnameVerifier HostnameVerifier { get; set; }

        public sealed class SecurityMode : java.lang.Enum
        {
            public static readonly SecurityMode required = new();

            private SecurityMode()
            {
            }
        }
    }
}
