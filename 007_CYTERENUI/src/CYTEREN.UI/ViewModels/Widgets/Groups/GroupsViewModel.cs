/*
 * Provides the Groups widget. A static descriptor gives its title, icon, content type and sizes.
 * Each instance keeps a UI-bound list of group view models sorted by name. The constructor
 * subscribes to the group service's change set, wraps each membership in a GroupViewModel, sorts
 * the list and binds it to Groups on the UI scheduler. Disposing the widget ends that single
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.ViewModels.Widgets.Groups.Controls;
using CYTEREN.Utils.Extensions;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.Localization;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Groups;

public class GroupsViewModel : WidgetViewModel, IContent
{
    /// <summary>
    /// Shared by every instance. The default size is 6 high by 4 wide, and the minimum is 3 by 2.
    /// The filter and info content types are left null.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
    {
        Title                          = LocalizationResource.CommonGroups,
        IconName                       = "groups.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType      = WorkspaceFrameContentType.Groups,
        AttachableGroup                = AttachableGroup.Telephony,
        AttachableType                 = AttachableType.Button,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType  = null,
        DefaultHeight                  = 6,
        DefaultWidth                   = 4,
        MinimalHeight                  = 3,
        MinimalWidth                   = 2
    };
    private bool _disposed;
    private readonly IDisposable _groupsSubscribe;

    #region Fields

    private readonly ReadOnlyObservableCollection<GroupViewModel> _groups;

    #endregion

    #region Properties

    public ReadOnlyObservableCollection<GroupViewModel> Groups => _groups;
    
    #endregion
    
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _groupsSubscribe?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
    public GroupsViewModel(IOneHubGroupService? oneHubGroupService = null,
                           IScheduler scheduler = null)
    {
        // Records one usage metric each time a Groups widget is constructed.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "Groups");
        oneHubGroupService ??= Splat.Locator.Current.GetService<IOneHubGroupService>()!;

        // Each GroupViewModel resolves its own service from the locator; it does not receive the
        // service passed to this constructor. A null name sorts as an empty string, so it comes
        // first. ObserveOn comes before Bind so the collection is changed on the UI scheduler.
        // With a Bind reset threshold of 25, a batch of 26 or more changes resets the list instead
        // of applying each change. DisposeMany disposes each GroupViewModel when it leaves the
        // set.
        _groupsSubscribe = oneHubGroupService.Connect()
            .Transform(oneHubGroupMembership => new GroupViewModel(oneHubGroupMembership))
            .Sort(SortExpressionComparer<GroupViewModel>.Ascending(x => x.OneHubGroupMembershipProxy.Name ?? string.Empty))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _groups, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in group memberships observable pipeline");
    }
}
