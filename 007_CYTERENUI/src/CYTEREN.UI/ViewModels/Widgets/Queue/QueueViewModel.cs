/*
 * Drives the queue widget from its ContentInfo. The title comes from the queue name. A
 * GroupViewModel is built from the group membership whose id matches the queue id. Statistics,
 * agents and calls view models are created for the queue while services are connected. Three
 * reactive chains combine ContentInfo with membership updates and with connection status. Child
 * view models are always disposed and replaced, never updated in place. ErrorOccured mirrors
 * whether a group view model exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Connection.Models;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Groups.Controls;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

namespace CYTEREN.UI.ViewModels.Widgets.Queue;

public class QueueViewModel : WidgetViewModel, IContentInfo<QueueContentInfo>
{
    // ReSharper disable once MemberCanBePrivate.Global
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        IconName = "iqueue.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType = Services.Workspaces.Models.WorkspaceFrameContentType.Queue,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.Widget,
        WorkspaceFrameContentInfoType = typeof(QueueContentInfo),
        DefaultWidth = 4,
        DefaultHeight = 6,
        MinimalWidth = 4,
        MinimalHeight = 3,
    };

    /// <summary>
    /// Hides the base ContentInfo; the explicit interface property below reads and writes this one.
    /// </summary>
    [Reactive]
    public new QueueContentInfo? ContentInfo
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [Reactive]
    public GroupViewModel? GroupViewModel
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [Reactive]
    public QueueStatisticsViewModel? QueueStatisticsViewModel
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [Reactive]
    public QueueAgentsViewModel? QueueAgentsViewModel
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [Reactive]
    public QueueCallsViewModel? QueueCallsViewModel
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Set from QueueName of each non-null ContentInfo, on the UI scheduler.
    /// </summary>
    [ObservableAsProperty]
    public string? Title { get; }

    [ObservableAsProperty]
    public IEnumerable<OneHubGroupMembership>? GroupMemberships { get; }


    private readonly ILogger _logger = NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Holds only the pipeline subscriptions; child view models are disposed separately by
    /// CleanGroup and CleanQueue.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = []; // dispose only when view model is removed
    private bool _disposed;
    /// <summary>
    /// The membership last passed to CreateGroupViewModel; the membership chain compares new
    /// results against its Id to skip rebuilding an unchanged group.
    /// </summary>
    private OneHubGroupMembership? _groupMembership;

    public QueueViewModel(
        IOneHubConnectionService? oneHubConnectionService = null,
        IOneHubGroupService? oneHubGroupService = null,
        IScheduler? scheduler = null
    )
    {
        Tracking.TrackMetrics("WidgetType", "Queue");
        oneHubConnectionService = oneHubConnectionService.EnsureService();
        oneHubGroupService = oneHubGroupService.EnsureService();

        // core listeners
        this.WhenAnyValue(x => x.ContentInfo)
            .WhereNotNull()
            .Select(contentInfo => contentInfo.QueueName)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Title)
            .DisposeWith(_cleanUp);


        // CombineLatest emits only after both ContentInfo and the membership stream have produced
        // a value. The Where lets a result through when no membership matches, when no group view
        // model exists, or when the matched Id differs from the last one used. For example, a
        // membership update that still matches the same queue Id keeps the existing
        // GroupViewModel. The old group is disposed before the replacement is created.
        this
            .WhenAnyValue(x => x.ContentInfo)
            .CombineLatest(
                oneHubGroupService.GroupMembershipsChanged,
                (contentInfo, groupMemberships) => GetAssociatedQueue(groupMemberships, contentInfo)
            )
            .Where(groupMembership => groupMembership == null || GroupViewModel == null || !groupMembership.Id.Equals(_groupMembership?.Id))
            .Do(_ => CleanGroup())
            .Select(CreateGroupViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(groupViewModel => GroupViewModel = groupViewModel)
            .DisposeWith(_cleanUp);

        // ErrorOccured is true whenever GroupViewModel is null, including before the first
        // membership update arrives.
        this
            .WhenAnyValue(x => x.GroupViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(groupViewModel => ErrorOccured = groupViewModel == null)
            .DisposeWith(_cleanUp);


        // CleanQueue runs on every emission, including while connected, so each new ContentInfo or
        // status change disposes the three children before they are recreated. The group is
        // cleared only when the status reports Disconnected. Children are created only when
        // connected and ContentInfo is set.
        this
            .WhenAnyValue(x => x.ContentInfo)
            .CombineLatest(
                oneHubConnectionService.ServicesConnectionStatusChanged,
                (contentInfo, servicesConnected) => new
                {
                    ContentInfo = contentInfo,
                    ServicesConnected = servicesConnected
                }
            )
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Do(x => CleanQueue(x.ServicesConnected))
            .Where(x => x.ServicesConnected.Connected && x.ContentInfo != null)
            .Select(x => x.ContentInfo!.QueueId)
            .Subscribe(CreateQueue)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// Returns null if either input is null. Otherwise it returns the first membership whose Id
    /// equals the queue id read from the ContentInfo property, or null if none matches.
    /// </summary>
    private OneHubGroupMembership? GetAssociatedQueue(
        IEnumerable<OneHubGroupMembership>? groupMemberships,
        QueueContentInfo? contentInfo
    )
    {
        if (groupMemberships == null || contentInfo == null)
            return null;

        return groupMemberships.FirstOrDefault(groupMembership =>
            groupMembership.Id.Equals(ContentInfo!.QueueId)
        );
    }

    /// <summary>
    /// Records the membership before returning, so the next filter check compares against it; a
    /// null membership gives a null view model.
    /// </summary>
    private GroupViewModel? CreateGroupViewModel(OneHubGroupMembership? oneHubGroupMembership)
    {
        _groupMembership = oneHubGroupMembership;
        return oneHubGroupMembership == null ? null : new GroupViewModel(oneHubGroupMembership);
    }

    private void CleanQueue(OneHubServicesConnectionStatus servicesConnectionStatus)
    {
        if (servicesConnectionStatus.Disconnected)
        {
            CleanGroup();
        }
        CleanQueue();
    }

    /// <summary>
    /// All three children are built for the same queue id and resolve their own services.
    /// </summary>
    private void CreateQueue(string queueId)
    {
        _logger.Debug("");
        QueueStatisticsViewModel = new QueueStatisticsViewModel(queueId);
        QueueAgentsViewModel = new QueueAgentsViewModel(queueId);
        QueueCallsViewModel = new QueueCallsViewModel(queueId);
    }

    /// <summary>
    /// Disposes before clearing, so listeners see the property turn null only after the old group
    /// is released.
    /// </summary>
    private void CleanGroup()
    {
        _logger.Debug("");
        GroupViewModel?.Dispose();
        GroupViewModel = null;
    }

    /// <summary>
    /// Disposes each child before setting it to null, so the agents pipeline and the other children
    /// stop before the widget drops them.
    /// </summary>
    private void CleanQueue()
    {
        _logger.Debug("");
        QueueStatisticsViewModel?.Dispose();
        QueueStatisticsViewModel = null;
        QueueAgentsViewModel?.Dispose();
        QueueAgentsViewModel = null;
        QueueCallsViewModel?.Dispose();
        QueueCallsViewModel = null;
    }

    #region IDisposable

    /// <summary>
    /// Subscriptions are disposed first so no pipeline emission can recreate children after they
    /// are cleaned up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Clean-up MANAGED resources in case of real Dispose request

                _cleanUp.Dispose();
                // Individual cleanup
                CleanGroup();
                CleanQueue();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion

    #region IContentInfo<>

    /// <summary>
    /// The setter casts to QueueContentInfo, so any other ContentInfo type throws. The getter's
    /// null-forgiving operator does not stop it from returning null.
    /// </summary>
    ContentInfo IContentInfo.ContentInfo
    {
        get => ContentInfo!;
        set => ContentInfo = (QueueContentInfo)value;
    }

    #endregion
}
