using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a workspace frame content.
    ///
    /// It provides the ability to restore the state of the workspace frame content. Sets the following properties:
    /// - IsExpanded: Use the previous state of the workspace frame content.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [XmlInclude(typeof(AddressBookWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(FaxListWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(CallListWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(ChatWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(VoiceListWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(AudioRecordsWorkspaceFrameContentFilter))]
    [XmlInclude(typeof(RedirectsWorkspaceFrameContentFilter))]
    public class WorkspaceFrameContentFilter
    {
        /// <summary>
        /// False by default; subclasses that want expanded content set it in their constructor. A
        /// new subclass must be added to the XmlInclude list, or XmlSerializer cannot handle it
        /// through this base type.
        /// </summary>
        public bool IsExpanded { get; set; }
    }
}
