/*
 * Builds a web-app page address carrying the access token, theme and language.
 */
namespace CYTEREN.Domain.Services.Common;

public interface IWebViewUriBuilder
{
    Uri GetAuthenticatedWebViewUri(string resource, string uiTheme, string httpLanguageCode);
}
