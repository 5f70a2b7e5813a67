/*
 * Builds the address of a page of the server's web application. It uses the UCI connection's
 * protocol, host and web port, plus the current access token, the theme and the language.
 */
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// The address of a page of the server's web application, logged in with the access token.
/// </summary>
public class WebViewUriBuilder : IWebViewUriBuilder
{
    private IUciConnectionService? _uciConnectionService;
    private IAuthenticationService? _authenticationService;

    public WebViewUriBuilder(IUciConnectionService? uciConnectionService = null, IAuthenticationService? authenticationService = null)
    {
        _uciConnectionService = uciConnectionService;
        _authenticationService = authenticationService;
    }

    public Uri GetAuthenticatedWebViewUri(string resource, string uiTheme, string httpLanguageCode)
    {
        // When not injected, both services are resolved on the first call and kept for later
        // calls.
        _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);
        _authenticationService ??= ValidateUtils.EnsureService<IAuthenticationService>(null);

        // Only "//" follows ProtocolPrefix, so the prefix must already end in a colon. Everything
        // after "/app/#" is the fragment, read by the web app in the browser. A null token becomes
        // an empty escaped value.
        return new Uri($"{_uciConnectionService.ProtocolPrefix}//{_uciConnectionService.NetworkHost}:{_uciConnectionService.WebPort}" +
                       $"/app/#/{resource}?token={Uri.EscapeDataString(_authenticationService.AccessToken ?? string.Empty)}" +
                       $"&theme={uiTheme}&lang={httpLanguageCode}");
    }
}
