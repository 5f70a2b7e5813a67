/*
 * Delegates every client and server certificate check, and the list of accepted issuers, to the
 * first X509 trust manager of the platform's default TrustManagerFactory. That delegate is built
 * once per instance when the field is initialized, so construction throws if the platform offers
 * no X509 trust manager.
 */
using javax.net.ssl;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
///  A TrustManager that validates certificates with the platform's default trust store.
/// </summary>
public class CustomTrustManager : X509TrustManager
{
    private readonly X509TrustManager _defaultTrustManager = CreateDefaultTrustManager();

    private static X509TrustManager CreateDefaultTrustManager()
    {
        var factory = TrustManagerFactory.getInstance(TrustManagerFactory.getDefaultAlgorithm());
        // Passing a null KeyStore makes the factory load the platform's default trust store
        // instead of a custom one.
        factory.init((java.security.KeyStore)null!);
        foreach (var trustManager in factory.getTrustManagers())
        {
            if (trustManager is X509TrustManager x509TrustManager)
            {
                return x509TrustManager;
            }
        }

        // Thrown from the field initializer, so the constructor fails rather than yielding an
        // instance without a delegate.
        throw new java.lang.IllegalStateException("No X509TrustManager available");
    }

    /// <inheritdoc/>
    public void checkClientTrusted(java.security.cert.X509Certificate[] chain, string authType)
    {
        _defaultTrustManager.checkClientTrusted(chain, authType);
    }

    /// <inheritdoc/>
    public void checkServerTrusted(java.security.cert.X509Certificate[] chain, string authType)
    {
        _defaultTrustManager.checkServerTrusted(chain, authType);
    }

    /// <inheritdoc/>
    public java.security.cert.X509Certificate[] getAcceptedIssuers() => _defaultTrustManager.getAcceptedIssuers();
}
