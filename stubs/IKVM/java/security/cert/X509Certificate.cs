// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
using System.Security.Cryptography.X509Certificates;

namespace java.security.cert
{
    public class X509Certificate
    {
        internal X509Certificate(X509Certificate2 certificate) => Certificate = certificate;

        internal X509Certificate2 Certificate { get; }
    }
}
