// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.security
{
    /// <summary>A key store; the callers only pass none (null) to choose the platform's trusted certificates.</summary>
    public class KeyStore
    {
        private KeyStore()
        {
        }
    }
}
