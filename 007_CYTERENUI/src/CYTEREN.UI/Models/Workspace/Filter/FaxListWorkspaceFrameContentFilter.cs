using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Widgets.FaxList;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group.Models;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a fax listing.
    ///
    /// It provides the ability to restore the state of the fax listing. Sets the following properties:
    /// - TimeFilter: The time filter to use for the fax listing.
    /// - Sorting: The sorting to use for the fax listing.
    /// - Folder: The folder to use for the fax listing.
    /// - IsAscending: The sorting direction to use for the fax listing.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(FaxListFilterViewModel))]
    public class FaxListWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// Defaults to all entries and all groups. IsExpanded and IsAscending stay false unless
        /// saved XML sets them.
        /// </summary>
        public TimeFilter TimeFilter { get; set; } = TimeFilter.All;

        public GroupFilter GroupFilter { get; set; } = GroupFilter.All;

        public ListSort Sorting { get; set; }

        public FaxFolder Folder { get; set; }

        /// <summary>
        /// The direction is kept apart from Sorting, so both must be restored to get the same order
        /// back.
        /// </summary>
        public bool IsAscending { get; set; }
    }
}
