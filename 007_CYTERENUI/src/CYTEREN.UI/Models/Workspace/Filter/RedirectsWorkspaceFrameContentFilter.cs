using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.UI.ViewModels.Widgets.Redirects;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for redirects.
    ///
    /// It provides the ability to restore the state of the redirects. Sets the following properties:
    /// - RedirectType: The type of redirect to display.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(RedirectsFilterViewModel))]
    public class RedirectsWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// The initializer also runs during deserialization, so XML without RedirectType restores
        /// P2PRedirectFrame.
        /// </summary>
        public OneHubRedirectType RedirectType { get; set; } = OneHubRedirectType.P2PRedirectFrame;
    }
}
