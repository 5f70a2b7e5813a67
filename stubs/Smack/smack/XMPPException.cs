// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack
{
    /// <summary>An XMPP failure; the UCI login reads its message.</summary>
    public class XMPPException : java.lang.Exception
    {
        internal XMPPException(string message) : base(message)
        {
        }
    }
}
