// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
using java.security.cert;

namespace javax.net.ssl
{
    public interface X509TrustManager : TrustManager
    {
        void checkClientTrusted(X509Certificate[] chain, string authType);

        void checkServerTrusted(X509Certificate[] chain, string authType);

        X509Certificate[] getAcceptedIssuers();
    }
}
