using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CYTEREN.UI.ViewModels.Widgets.AddressBook;
using CYTEREN.UI.ViewModels.Widgets.WebViews;

namespace CYTEREN.UI.Models.Workspace.Info;

/// <summary>
/// A class that holds information about a web view workspace frame content.
///
/// It provides the ability to restore the state of the web view workspace frame content. Sets the following properties:
/// - WebViewId: The id of the web view to display.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
[WorkspaceFrameContentInfo(typeof(WebViewContentInfo))]
public class WebViewWorkspaceFrameContentInfo : WorkspaceFrameContentInfo
{
    /// <summary>
    /// The ID of the web view to display.
    /// </summary>
    public string WebViewId { get; set; }
}
