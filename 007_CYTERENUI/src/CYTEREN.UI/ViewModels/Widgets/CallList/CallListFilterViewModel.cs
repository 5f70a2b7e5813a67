/*
 * Keeps the call list's filter choices (time, folder, group, sort, search text) as reactive
 * properties, seeded from a workspace filter object and copied back into it. Group choices come
 * from the group service's change stream, get merged with the default entries, and are sorted into
 * a bindable collection. A selected group that is removed and later added back is reselected.
 * Every selection change becomes a CallListFilter, which is throttled, deduplicated, shown as
 * active-filter chips on the main thread and published through a one-value replay subject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.CallList;

public class CallListFilterViewModel : ContentFilterViewModel
{
    private bool _disposed;
    private readonly IDisposable _groupFiltersSubscribe;
    private readonly IDisposable _filterChangedSubscribe;

    private readonly CallListWorkspaceFrameContentFilter _workspaceFrameContentFilter;
    private readonly ReadOnlyObservableCollection<GroupFilter> _groupFilters;
    /// <summary>
    /// Buffer of one, so a late subscriber gets the latest filter at once.
    /// </summary>
    private readonly ReplaySubject<CallListFilter> _filterChanged = new(1);
    /// <summary>
    /// Holds the selected group filter while its group is removed, so an equal item added later can
    /// be selected again.
    /// </summary>
    private GroupFilter? _cachedGroupFilter;

    [Reactive] public TimeFilter SelectedTimeFilter { get; set; }
    [Reactive] public ListSort SelectedSorting { get; set; }
    [Reactive] public CallFolder SelectedFolder { get; set; }
    [Reactive] public GroupFilter SelectedGroupFilter { get; set; }
    [Reactive] public string SearchTerm { get; set; }

    public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
    {
        get
        {
            // Copies the current selections in first, so callers see them even while the throttled
            // pipeline has not caught up.
            UpdateContentFilter();
            return _workspaceFrameContentFilter;
        }
    }

    public IObservable<CallListFilter> FilterChanged => _filterChanged.AsObservable();
    public ReadOnlyObservableCollection<GroupFilter> GroupFilters => _groupFilters;

    public CallListFilterViewModel(CallListWorkspaceFrameContentFilter workspaceFrameContentFilter,
        IOneHubGroupService oneHubGroupService = null,
        IScheduler scheduler = null)
    {
        oneHubGroupService ??= Splat.Locator.Current.GetService<IOneHubGroupService>();

        _workspaceFrameContentFilter = workspaceFrameContentFilter;
        // Runs before the subscriptions, so WhenAnyValue's first emission already carries the
        // stored options.
        SetFilterOptions(workspaceFrameContentFilter);

        // Groups become non-default filters and are merged with the defaults, then keyed by
        // GroupId. The sort puts IsDefault entries first and orders the rest by ascending GroupId.
        // ToCollection passes the whole sorted list to CheckSelectedGroupFilter after each change.
        _groupFiltersSubscribe = oneHubGroupService.Connect()
            .Transform(CreateGroupFilter)
            .OnItemAdded(AssignCachedGroupFilter)
            .OnItemRemoved(CacheGroupFilter, true)
            .RemoveKey()
            .Merge(GroupFilter.GetDefault().AsObservableChangeSet())
            .AddKey(x => x.GroupId)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SortAndBind(
                out _groupFilters,
                SortExpressionComparer<GroupFilter>
                    .Descending(x => x.IsDefault)
                    .ThenByAscending(x => x.GroupId))
            .ToCollection()
            .Do(CheckSelectedGroupFilter)
            .Subscribe();

        // Throttle lets only the last value of a 300 ms burst through, so typing "abc" quickly
        // yields one filter. DistinctUntilChanged compares filters by CallListFilter equality.
        // UpdateContentFilter runs before the search check, so a one-character term still updates
        // the workspace filter but is not published.
        _filterChangedSubscribe = this.WhenAnyValue(
                x => x.SelectedFolder,
                x => x.SelectedTimeFilter,
                x => x.SelectedGroupFilter,
                x => x.SelectedSorting,
                x => x.SearchTerm,
                CreateFilter)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Throttle(TimeSpan.FromMilliseconds(300), scheduler ?? RxApp.TaskpoolScheduler)
            .DistinctUntilChanged()
            .Do(_ => UpdateContentFilter())
            .Where(filter => string.IsNullOrEmpty(filter.SearchTerm) || filter.SearchTerm.Length >= 2 || filter.SearchTerm.Length == 0)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Do(SetActiveFilters)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(callListFilter => _filterChanged.OnNext(callListFilter));
    }

    /// <summary>
    /// Each chip type sets its own property back, and that change flows through the filter
    /// pipeline. Group resets to All instead of default, and the search term is left as it is.
    /// </summary>
    protected override void ResetActiveFilter(ActiveFilterViewModel activeFilterViewModel)
    {
        base.ResetActiveFilter(activeFilterViewModel);

        switch (activeFilterViewModel.FilterType)
        {
            case FilterType.Sort:
                SelectedSorting = default;
                break;
            case FilterType.Folder:
                SelectedFolder = default;
                break;
            case FilterType.Time:
                SelectedTimeFilter = default;
                break;
            case FilterType.Group:
                // Other group choices are absent from the list only by GroupId, so All is the
                // fallback.
                SelectedGroupFilter = GroupFilter.All;
                break;
        }
    }

    private void SetFilterOptions(CallListWorkspaceFrameContentFilter workspaceFrameContentFilter)
    {
        if (workspaceFrameContentFilter == null)
            return;

        SelectedTimeFilter = workspaceFrameContentFilter.TimeFilter;
        SelectedFolder = workspaceFrameContentFilter.Folder;
        SelectedGroupFilter = workspaceFrameContentFilter.GroupFilter;
        SelectedSorting = workspaceFrameContentFilter.Sorting;
        SearchTerm = string.Empty;
    }

    private GroupFilter CreateGroupFilter(OneHubGroupMembership oneHubGroupMembership)
    {
        return new GroupFilter(oneHubGroupMembership.Id, oneHubGroupMembership.Name, false, false);
    }

    /// <summary>
    /// Reselects only when the added item equals the cached one; the cache is then cleared so it is
    /// used once.
    /// </summary>
    private void AssignCachedGroupFilter(GroupFilter groupFilter)
    {
        if (_cachedGroupFilter == null)
            return;

        if (_cachedGroupFilter != groupFilter)
            return;

        // Runs through the dispatcher because this callback fires before the pipeline's ObserveOn.
        DispatcherUtils.Invoke(() => SelectedGroupFilter = _cachedGroupFilter);

        _cachedGroupFilter = null;
    }

    private void CacheGroupFilter(GroupFilter groupFilter)
    {
        var currentGroupFilter = SelectedGroupFilter;
        if (groupFilter == null)
            return;

        // Caches only when the removed item is the one currently selected.
        if (groupFilter != currentGroupFilter)
            return;

        _cachedGroupFilter = currentGroupFilter;
    }

    private void CheckSelectedGroupFilter(IReadOnlyCollection<GroupFilter> groupFilters)
    {
        // All and Own stay selected whatever groups exist.
        if (SelectedGroupFilter == GroupFilter.All || SelectedGroupFilter == GroupFilter.Own)
            return;

        if (groupFilters.Any(groupFilter => SelectedGroupFilter == groupFilter))
            return;

        // The selected group is gone from the list, so the selection falls back to All.
        SelectedGroupFilter = GroupFilter.All;
    }

    private CallListFilter CreateFilter(CallFolder callFolder, TimeFilter timeFilter, GroupFilter groupFilter,
        ListSort listSort, string searchTerm)
    {
        return new CallListFilter(callFolder, timeFilter, groupFilter, listSort, searchTerm);
    }

    private void SetActiveFilters(CallListFilter listFilter)
    {
        // The sort chip shows only for a descending order and is labelled with ListSort.Elapsed's
        // description; otherwise null is passed.
        UpdateOrRemoveFilter(FilterType.Sort,
            listFilter.OrderDirection == OneHubOrderDirection.Descending ? ListSort.Elapsed.GetEnumDescription() : null);
        UpdateOrRemoveFilter(FilterType.Folder,
            listFilter.CallFolder != default ? listFilter.CallFolder.GetEnumDescription() : null);
        UpdateOrRemoveFilter(FilterType.Time,
            listFilter.TimeFilter != default ? listFilter.TimeFilter.GetEnumDescription() : null);
        // A group chip shows only when the filter has a non-empty GroupId.
        UpdateOrRemoveFilter(FilterType.Group,
            listFilter.GroupId != string.Empty ? listFilter.GroupName : null);
    }

    /// <summary>
    /// SearchTerm is not copied, so only the four list options persist in the workspace filter.
    /// </summary>
    private void UpdateContentFilter()
    {
        _workspaceFrameContentFilter.TimeFilter = SelectedTimeFilter;
        _workspaceFrameContentFilter.Sorting = SelectedSorting;
        _workspaceFrameContentFilter.Folder = SelectedFolder;
        _workspaceFrameContentFilter.GroupFilter = SelectedGroupFilter;
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeat calls skip disposal, while base.Dispose still runs each time.
        if (!_disposed)
        {
            if (disposing)
            {
                _groupFiltersSubscribe?.Dispose();
                _filterChangedSubscribe?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
