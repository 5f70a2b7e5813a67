using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Widgets.Voicemails;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Voicemail.Models;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a voicemail listing.
    ///
    /// It provides the ability to restore the state of the voicemail listing. Sets the following properties:
    /// - TimeFilter: The time filter to use for the voicemail listing.
    /// - Sorting: The sorting to use for the voicemail listing.
    /// - Folder: The folder to use for the voicemail listing.
    /// - IsAscending: The sorting direction to use for the voicemail listing.
    /// - GroupFilter: The group filter to use for the voicemail listing.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(VoicemailsFilterViewModel))]
    public class VoiceListWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// Starts with all entries and all groups. IsExpanded and IsAscending remain false unless
        /// saved XML supplies them.
        /// </summary>
        public TimeFilter TimeFilter { get; set; } = TimeFilter.All;

        public ListSort Sorting { get; set; }

        public VoicemailFolder Folder { get; set; }

        public bool IsAscending { get; set; }

        public GroupFilter GroupFilter { get; set; } = GroupFilter.All;
    }
}
