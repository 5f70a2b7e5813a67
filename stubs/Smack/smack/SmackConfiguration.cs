// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using javax.net.ssl;

namespace org.jivesoftware.smack
{
    public static class SmackConfiguration
    {
        private static readonly HostnameVerifier DefaultHostnameVerifier = new PeerHostVerifier();

        public static HostnameVerifier getDefaultHostnameVerifier() => DefaultHostnameVerifier;

        /// <summary>Accepts the host name that the TLS session was opened to.</summary>
        private sealed class PeerHostVerifier : HostnameVerifier
        {
            public bool verify(string hostname, SSLSession session) =>
                string.Equals(hostname, session?.getPeerHost(), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
