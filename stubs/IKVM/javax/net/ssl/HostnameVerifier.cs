// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace javax.net.ssl
{
    public interface HostnameVerifier
    {
        bool verify(string hostname, SSLSession session);
    }
}
