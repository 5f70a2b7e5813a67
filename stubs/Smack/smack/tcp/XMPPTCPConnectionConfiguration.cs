// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using javax.net.ssl;
using org.jivesoftware.smack.util;

namespace org.jivesoftware.smack.tcp
{
    public sealed class XMPPTCPConnectionConfiguration : ConnectionConfiguration
    {
        private XMPPTCPConnectionConfiguration()
        {
        }

        public static Builder builder() => new();

        public sealed class Builder
        {
            private readonly XMPPTCPConnectionConfiguration _configuration = new();

            internal Builder()
            {
            }

            public Builder setHost(string host) => Set(() => _configuration.Host = host);

            public Builder setPort(int port) => Set(() => _configuration.Port = port);

            public Builder setXmppDomain(string xmppDomain) => Set(() => _configuration.XmppDomain = xmppDomain);

            public Builder setResource(string resource) => Set(() => _configuration.Resource = resource);

            public Builder setUsernameAndPassword(string username, string password) =>
                Set(() => (_configuration.Username, _configuration.Password) = (username, password));

            /// <summary>
            /// The security mode, SSL context factory, trust manager and hostname verifier are only
            /// stored. The connection never starts TLS, so a required security mode does not make
            /// it fail as it would in Smack.
            /// </summary>
            public Builder setSecurityMode(SecurityMode securityMode) => Set(() => _configuration.Security = securityMode);

            public Builder setSslContextFactory(SslContextFactory sslContextFactory) => Set(() => _configuration.SslContextFactory = sslContextFactory);

            public Builder setCustomX509TrustManager(X509TrustManager trustManager) => Set(() => _configuration.TrustManager = trustManager);

            public Builder setHostnameVerifier(HostnameVerifier hostnameVerifier) => Set(() => _configuration.HostnameVerifier = hostnameVerifier);

            /// <summary>
            /// This returns the builder's own object, so any setter called later also changes a
            /// configuration that was already built. Smack's build creates a new configuration each
            /// time.
            /// </summary>
            public XMPPTCPConnectionConfiguration build() => _configuration;

            private Builder Set(System.Action set)
            {
                set();
                return this;
            }
        }
    }
}
