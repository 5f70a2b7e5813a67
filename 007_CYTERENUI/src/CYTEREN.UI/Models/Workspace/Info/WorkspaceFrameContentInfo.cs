using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace CYTEREN.UI.Models.Workspace.Info
{
    /// <summary>
    /// A class that holds information about a workspace frame content.
    ///
    /// It provides the ability to restore the state of the workspace frame content.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [XmlInclude(typeof(WebViewWorkspaceFrameContentInfo))]
    [XmlInclude(typeof(QueueWorkspaceFrameContentInfo))]
    [XmlInclude(typeof(ListWorkspaceFrameContentInfo))]
    [XmlInclude(typeof(ConferencesWorkspaceFrameContentInfo))]
    public class WorkspaceFrameContentInfo
    {
    }
}
