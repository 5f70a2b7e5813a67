/*
 * Returns true to accept a web view certificate error, false to refuse.
 */
using Microsoft.Web.WebView2.Core;

namespace CYTEREN.Domain.Services.Common;

public interface ICertificateValidationService
{
    bool WebViewCertValidate(CoreWebView2ServerCertificateErrorDetectedEventArgs eventArgs);
}
