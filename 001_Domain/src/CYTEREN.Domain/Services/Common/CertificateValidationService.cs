using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using Microsoft.Web.WebView2.Core;

namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// Decides on certificate errors of web views: the server's own pages (often with a certificate of its own making)
/// are accepted when so configured, any other page's are refused.
/// </summary>
public class CertificateValidationService : ICertificateValidationService
{
    private readonly bool _acceptServerCertificate;
    private IUciConnectionService? _uciConnectionService;

    public CertificateValidationService(bool acceptServerCertificate, IUciConnectionService? uciConnectionService = null)
    {
        _acceptServerCertificate = acceptServerCertificate;
        _uciConnectionService = uciConnectionService;
    }

    private IUciConnectionService UciConnectionService => _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);

    public bool WebViewCertValidate(CoreWebView2ServerCertificateErrorDetectedEventArgs eventArgs) =>
        _acceptServerCertificate
        && Uri.TryCreate(eventArgs.RequestUri, UriKind.Absolute, out var requestUri)
        && string.Equals(requestUri.Host, UciConnectionService.NetworkHost, StringComparison.OrdinalIgnoreCase);
}
