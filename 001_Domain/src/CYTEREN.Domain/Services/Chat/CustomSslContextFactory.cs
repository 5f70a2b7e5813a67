using javax.net.ssl;
using org.jivesoftware.smack.util;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
/// Partly implementation of SslContextFactory to create a SSLContext that uses a TrustManager
/// </summary>
public class CustomSslContextFactory : SslContextFactory
{
    private readonly SSLContext _sslContext;

    /// <summary>
    /// Creates a new SslContextFactory with a custom TrustManager
    /// </summary>
    /// <param name="trustManager">Accepts server certificates by a custom rule</param>
    public CustomSslContextFactory(TrustManager trustManager)
    {
        _sslContext = SSLContext.getInstance("TLS");
        // Null key managers mean no client certificate is offered; only the given trust manager
        // judges server certificates.
        _sslContext.init(null, new TrustManager[] { trustManager }, new java.security.SecureRandom());
    }

    public SSLContext createSslContext()
    {
        // Returns the same context on every call; it is built once in the constructor.
        return _sslContext;
    }
}
