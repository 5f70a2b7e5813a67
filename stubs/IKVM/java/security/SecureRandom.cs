// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.security
{
    /// <summary>The random source handed to SSLContext.init; .NET's TLS takes its randomness from the platform.</summary>
    public class SecureRandom
    {
    }
}
