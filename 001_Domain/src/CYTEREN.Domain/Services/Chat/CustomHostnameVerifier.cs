using javax.net.ssl;
using org.jivesoftware.smack;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
/// A hostname verifier that uses the default hostname verification of the XMPP library.
/// </summary>
public class CustomHostnameVerifier : HostnameVerifier
{
    public bool verify(string hostname, SSLSession session)
    {
        var defaultVerifier = SmackConfiguration.getDefaultHostnameVerifier();
        // With no default verifier configured, every hostname is rejected, so a missing setup
        // fails closed.
        return defaultVerifier != null && defaultVerifier.verify(hostname, session);
    }
}
