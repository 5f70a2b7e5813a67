using System;

namespace CYTEREN.UI.Services.WebViews
{
    /// <summary>Builds the address of a page of the telephone system's web server, signed in as the user.</summary>
    public interface IWebViewUriBuilder
    {
        /// <summary>The address of <paramref name="resource"/> (a path below the web server's app) with the user's token, the theme ("light"/"dark") and the language.</summary>
        Uri GetAuthenticatedWebViewUri(string resource, string uiTheme, string httpLanguageCode);
    }
}
