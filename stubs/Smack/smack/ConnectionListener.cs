// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack
{
    public interface ConnectionListener
    {
        void connecting(XMPPConnection connection);

        void connected(XMPPConnection connection);

        void authenticated(XMPPConnection connection, bool resumed);

        void connectionClosed();

        void connectionClosedOnError(java.lang.Exception exception);
    }
}
