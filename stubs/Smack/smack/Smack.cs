// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack
{
    public static class Smack
    {
        /// <summary>Nothing to load: this replacement needs no providers.</summary>
        public static void ensureInitialized()
        {
        }

        public static string getVersion() => "4.4";
    }
}
