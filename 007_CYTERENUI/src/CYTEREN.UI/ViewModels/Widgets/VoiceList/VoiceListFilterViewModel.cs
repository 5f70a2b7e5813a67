/*
 * Keeps the voicemail list's filter selections (time, folder, group, sort order, expansion) and
 * publishes each change as a VoicemailListFilter. The constructor first copies the saved workspace
 * filter into the reactive properties. It then builds a group list from the mailbox service's
 * change set plus a fixed All entry, sorts it and binds it to GroupFilters. When the selected
 * group leaves that list, it is remembered, the selection falls back to All, and it is restored if
 * an equal group returns. The WorkspaceFrameContentFilter getter writes the current selections
 * back into the shared filter object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.VoiceList;

public class VoiceListFilterViewModel : ContentFilterViewModel
{
    /// <summary>
    /// Replays the latest filter to late subscribers; because WhenAnyValue emits on subscription, a
    /// first filter is queued as soon as construction finishes.
    /// </summary>
    private readonly ISubject<VoicemailListFilter> _filterChanged = new ReplaySubject<VoicemailListFilter>(1);
    private readonly IDisposable _filterChangedSubscribe;
    private readonly IDisposable _groupFiltersSubscribe;
    private readonly ReadOnlyObservableCollection<GroupFilter> _groupFilters;

    private readonly VoiceListWorkspaceFrameContentFilter _workspaceFrameContentFilter;
    /// <summary>
    /// Holds the selected group while its mailbox is missing from the list, so it can be
    /// re-selected when an equal item is added; null when nothing is pending.
    /// </summary>
    private GroupFilter _cachedGroupFilter;

    private bool _disposed;

    [Reactive] public TimeFilter SelectedTimeFilter { get; set; }
    [Reactive] public VoicemailFolder SelectedFolder { get; set; }
    [Reactive] public GroupFilter SelectedGroupFilter { get; set; }
    [Reactive] public bool IsAscending { get; set; }
    [Reactive] public bool IsExpanded { get; set; }

    public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
    {
        // Each read copies the live selections into the instance passed to the constructor, so
        // callers get the current state rather than what was loaded.
        get
        {
            _workspaceFrameContentFilter.TimeFilter = SelectedTimeFilter;
            _workspaceFrameContentFilter.Folder = SelectedFolder;
            _workspaceFrameContentFilter.GroupFilter = SelectedGroupFilter;
            _workspaceFrameContentFilter.IsAscending = IsAscending;
            _workspaceFrameContentFilter.IsExpanded = IsExpanded;

            return _workspaceFrameContentFilter;
        }
    }

    public string FolderGroupName { get; } = Guid.NewGuid().ToString();
    public IObservable<VoicemailListFilter> FilterChanged => _filterChanged.AsObservable();
    public ReadOnlyObservableCollection<GroupFilter> GroupFilters => _groupFilters;

    public VoiceListFilterViewModel(VoiceListWorkspaceFrameContentFilter workspaceFrameContentFilter,
        IUciVoicemailListService uciVoicemailListService = null,
        IScheduler scheduler = null)
    {
        // Falls back to the Splat service locator when no service is injected.
        uciVoicemailListService ??= Locator.Current.GetService<IUciVoicemailListService>();

        _workspaceFrameContentFilter = workspaceFrameContentFilter;

        // Runs before the pipelines are built, so the restored selections go into the first
        // emitted filter.
        SetFilterOptions(workspaceFrameContentFilter);

        // The add and remove hooks sit upstream of the sort and bind, so a removed selected group
        // is cached before CheckSelectedGroupFilter resets the selection to All.
        var source = uciVoicemailListService
            .Connect()
            .Transform(CreateGroupFilter)
            .OnItemAdded(AssignCachedGroupFilter)
            .OnItemRemoved(CacheGroupFilter)
            .Merge(
                new List<GroupFilter>
                {
                    GroupFilter.All
                }.AsObservableChangeSet())
            .AddKey(x => x.GroupId);

        _groupFiltersSubscribe = source
            .Sort(SortExpressionComparer<GroupFilter>.Descending(x => x.IsDefault)
                .ThenByAscending(x => x.GroupId))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _groupFilters)
            .ToCollection()
            .Do(CheckSelectedGroupFilter)
            .Subscribe();

        // IsExpanded is not watched, so toggling expansion never emits a new filter; without an
        // injected scheduler, emission moves to the task pool.
        _filterChangedSubscribe = this.WhenAnyValue(x => x.SelectedFolder, x => x.SelectedTimeFilter,
                x => x.SelectedGroupFilter, x => x.IsAscending, CreateRemoteFilter)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(x => _filterChanged.OnNext(x));
    }

    private void SetFilterOptions(VoiceListWorkspaceFrameContentFilter workspaceFrameContentFilter)
    {
        if (workspaceFrameContentFilter == null)
        {
            return;
        }

        SelectedTimeFilter = workspaceFrameContentFilter.TimeFilter;
        SelectedFolder = workspaceFrameContentFilter.Folder;
        SelectedGroupFilter = workspaceFrameContentFilter.GroupFilter;
        IsAscending = workspaceFrameContentFilter.IsAscending;
        IsExpanded = workspaceFrameContentFilter.IsExpanded;
    }

    private GroupFilter CreateGroupFilter(Domain.Models.Uci.Lists.UciMailbox uciMailbox)
    {
        return new GroupFilter(uciMailbox.MailboxId , uciMailbox.MailboxName);
    }

    private void AssignCachedGroupFilter(GroupFilter groupFilter)
    {
        if (_cachedGroupFilter == null)
        {
            return;
        }

        // Only the cached group is restored, and adding any other group leaves the pending cache
        // untouched.
        if (_cachedGroupFilter != groupFilter)
        {
            return;
        }

        // Routed through DispatcherUtils because this hook runs before ObserveOn, on whatever
        // thread the service emits on.
        DispatcherUtils.Invoke(() => SelectedGroupFilter = _cachedGroupFilter);
        _cachedGroupFilter = null;
    }

    private void CacheGroupFilter(GroupFilter groupFilter)
    {
        var oldGroupFilter = SelectedGroupFilter;

        if (groupFilter == null)
        {
            return;
        }

        // Removing a group that is not the current selection is ignored.
        if (groupFilter != oldGroupFilter)
        {
            return;
        }

        _cachedGroupFilter = oldGroupFilter;
    }

    private void CheckSelectedGroupFilter(IReadOnlyCollection<GroupFilter> groupFilters)
    {
        // Example: if the selected group's mailbox is removed, the bound list no longer contains
        // it and the selection becomes All.
        if (groupFilters.Any(groupFilter => SelectedGroupFilter == groupFilter))
        {
            return;
        }

        SelectedGroupFilter = GroupFilter.All;
    }

    private VoicemailListFilter CreateRemoteFilter(VoicemailFolder folder, TimeFilter timeFilter,
        GroupFilter groupFilter, bool isAscending)
    {
        return new VoicemailListFilter(folder, timeFilter, groupFilter, isAscending);
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls skip the subscription cleanup, but the base
        // Dispose is still called each time.
        if (!_disposed)
        {
            if (disposing)
            {
                _filterChangedSubscribe?.Dispose();
                _groupFiltersSubscribe?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
