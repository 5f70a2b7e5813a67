using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.Models.Workspace.Info;

/// <summary>
/// A class that holds information about a list workspace frame content.
///
/// It provides the ability to restore the state of the list workspace frame content. Sets the following properties:
/// - IsDetailsCollapsed: A boolean that indicates whether the details section is collapsed.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
[WorkspaceFrameContentInfo(typeof(ListContentInfo))]
public class ListWorkspaceFrameContentInfo : WorkspaceFrameContentInfo
{
    /// <summary>
    /// Restored as false when absent from XML. Deserializing through the base depends on its
    /// XmlInclude entry.
    /// </summary>
    public bool IsDetailsCollapsed { get; set; } = false;
}
