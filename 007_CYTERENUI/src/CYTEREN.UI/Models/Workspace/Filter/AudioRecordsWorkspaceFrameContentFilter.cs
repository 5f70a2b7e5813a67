using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Widgets.AudioRecords;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for an audio records listing.
    ///
    /// It provides the ability to restore the state of the audio records listing.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(AudioRecordsFilterViewModel))]
    public class AudioRecordsWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// No constructor sets IsExpanded here, so it stays false unless saved XML sets it. Sorting
        /// starts at its enum default.
        /// </summary>
        public TimeFilter TimeFilter { get; set; } = TimeFilter.All;

        public ListSort Sorting { get; set; }
    }
}
