// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// The default algorithm gives the platform's trust manager: a chain is trusted when .NET builds it to a trusted root.
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using java.security;

namespace javax.net.ssl
{
    public class TrustManagerFactory
    {
        private TrustManager[] _trustManagers;

        private TrustManagerFactory()
        {
        }

        public static string getDefaultAlgorithm() => "PKIX";

        /// <summary>
        /// An unknown algorithm throws a plain java.lang.Exception in this stub, not the
        /// NoSuchAlgorithmException that the real getInstance throws.
        /// </summary>
        public static TrustManagerFactory getInstance(string algorithm) =>
            algorithm == getDefaultAlgorithm() ? new TrustManagerFactory() : throw new java.lang.Exception($"{algorithm} TrustManagerFactory not available");

        /// <param name="keyStore">null: the platform's trusted root certificates</param>
        public void init(KeyStore keyStore) => _trustManagers = new TrustManager[] { new PlatformTrustManager() };

        public TrustManager[] getTrustManagers() => _trustManagers ?? throw new java.lang.IllegalStateException("TrustManagerFactoryImpl is not initialized");

        private sealed class PlatformTrustManager : X509TrustManager
        {
            public void checkClientTrusted(java.security.cert.X509Certificate[] chain, string authType) => Check(chain);

            public void checkServerTrusted(java.security.cert.X509Certificate[] chain, string authType) => Check(chain);

            public java.security.cert.X509Certificate[] getAcceptedIssuers()
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Select(c => new java.security.cert.X509Certificate(c)).ToArray();
            }

            private static void Check(java.security.cert.X509Certificate[] chain)
            {
                using var x509Chain = new X509Chain();
                x509Chain.ChainPolicy.ExtraStore.AddRange(chain.Skip(1).Select(c => c.Certificate).ToArray());
                // A failed check throws a plain java.lang.Exception, not a CertificateException,
                // and an empty chain fails the same way instead of with IllegalArgumentException.
                if (chain.Length == 0 || !x509Chain.Build(chain[0].Certificate))
                {
                    throw new java.lang.Exception("PKIX path building failed: unable to find valid certification path to requested target");
                }
            }
        }
    }
}
