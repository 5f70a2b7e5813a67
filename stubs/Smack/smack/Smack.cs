// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack
{
    public static class Smack
    {
        /// <summary>Nothing to load: the providers this replacement needs are built in.</summary>
        public static void ensureInitialized()
        {
        }

        /// <summary>
        /// Fixed here; Smack returns its full release version.
        /// </summary>
        public static string getVersion() => "4.4";
    }
}
