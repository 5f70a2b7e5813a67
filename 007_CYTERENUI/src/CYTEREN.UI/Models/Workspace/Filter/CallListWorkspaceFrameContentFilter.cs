using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Widgets.CallList;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Journal.Models;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a call list.
    ///
    /// It provides the ability to restore the state of the call list. Sets the following properties:
    /// - Time: The time filter to use for the call list.
    /// - Sorting: The sorting to use for the call list.
    /// - Folder: The folder to use for the call list.
    /// - GroupFilter: The group filter to use for the call list.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(CallListFilterViewModel))]
    public class CallListWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// Unlike the other listings, the call list starts expanded and limited to today. Elements
        /// missing from saved XML keep these constructor values.
        /// </summary>
        public CallListWorkspaceFrameContentFilter()
        {
            IsExpanded = true;
            TimeFilter = TimeFilter.Today;
            GroupFilter = GroupFilter.All;
        }

        public TimeFilter TimeFilter { get; set; }

        public ListSort Sorting { get; set; }

        public CallFolder Folder { get; set; }

        public GroupFilter GroupFilter { get; set; }
    }
}
