// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace javax.net.ssl
{
    /// <summary>The settings of a TLS context: protocol, key and trust managers.</summary>
    public class SSLContext
    {
        private readonly string _protocol;
        private KeyManager[] _keyManagers;
        private TrustManager[] _trustManagers;

        private SSLContext(string protocol) => _protocol = protocol;

        public static SSLContext getInstance(string protocol) => new(protocol);

        public void init(KeyManager[] keyManagers, TrustManager[] trustManagers, java.security.SecureRandom random)
        {
            _keyManagers = keyManagers;
            _trustManagers = trustManagers;
        }
    }
}
