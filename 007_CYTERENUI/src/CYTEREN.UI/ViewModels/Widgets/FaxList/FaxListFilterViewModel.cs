/*
 * Holds the fax list's filter choices (folder, time range, group, sort order) and publishes them
 * as one FaxListFilter. The constructor copies the saved workspace filter into the four selections
 * and then builds two pipelines. The first turns the group service's memberships into GroupFilter
 * options, adds the default option, and sorts and binds them for the view. The second combines the
 * four selections, waits for them to settle, writes them back into the shared workspace filter,
 * and refreshes the active-filter chips on the main thread. It then pushes the result through
 * FilterChanged. Dispose tears down both pipelines.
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
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.FaxList;

public class FaxListFilterViewModel : ContentFilterViewModel
{
	/// <summary>
	/// A replay size of one means a late subscriber, such as the list view model switching to this
	/// instance, still gets the latest filter at once.
	/// </summary>
	private readonly ReplaySubject<FaxListFilter> _filterChanged = new ReplaySubject<FaxListFilter>(1);

	/// <summary>
	/// Guards Dispose so the subscriptions are disposed only once.
	/// </summary>
	private bool _disposed;

	private readonly IDisposable? _groupFiltersSubscribe;

	private readonly IDisposable? _filterChangedSubscribe;

	private readonly FaxListWorkspaceFrameContentFilter _workspaceFrameContentFilter;

	private readonly ReadOnlyObservableCollection<GroupFilter>? _groupFilters;

	/// <summary>
	/// Holds the selected group while it is briefly removed from the group list, so the selection
	/// can be restored if the same group is added again.
	/// </summary>
	private GroupFilter? _cachedGroupFilter;

	/// <summary>
	/// A fresh GUID string per instance, so no two filter view models share the same value.
	/// </summary>
	public string FolderGroupName { get; } = Guid.NewGuid().ToString();

	[Reactive]
	public TimeFilter SelectedTimeFilter { get; set; }

	[Reactive]
	public ListSort SelectedSorting { get; set; }

	[Reactive]
	public FaxFolder SelectedFolder { get; set; }

	[Reactive]
	public GroupFilter? SelectedGroupFilter { get; set; }

	public override WorkspaceFrameContentFilter? WorkspaceFrameContentFilter
	{
		get
		{
			// Copies the current selections into the stored filter first, so a caller always reads
			// the live values, even during the 300 ms throttle window.
			UpdateContentFilter();
			return _workspaceFrameContentFilter;
		}
	}

	public IObservable<FaxListFilter> FilterChanged => _filterChanged.AsObservable();

	public ReadOnlyObservableCollection<GroupFilter>? GroupFilters => _groupFilters;

	public FaxListFilterViewModel(FaxListWorkspaceFrameContentFilter workspaceFrameContentFilter, IOneHubGroupService? oneHubGroupService = null, IScheduler? scheduler = null)
	{
		// Falls back to the Splat service locator when no group service is injected.
		oneHubGroupService = oneHubGroupService ?? Locator.Current.GetService<IOneHubGroupService>();
		_workspaceFrameContentFilter = workspaceFrameContentFilter;
		SetFilterOptions(workspaceFrameContentFilter);
		// Sort order puts the default option first (IsDefault descending) and the rest by GroupId.
		// OnItemRemoved runs before CheckSelectedGroupFilter, so a removed selected group is
		// cached before the selection falls back to All.
		_groupFiltersSubscribe = oneHubGroupService!.Connect().RemoveKey()
			.Transform(CreateGroupFilter)
			.OnItemAdded(AssignCachedGroupFilter)
			.OnItemRemoved(CacheGroupFilter)
			.Merge(GroupFilter.GetDefault().AsObservableChangeSet())
			.AddKey((GroupFilter x) => x.GroupId)
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.SortAndBind(out _groupFilters, SortExpressionComparer<GroupFilter>.Descending((GroupFilter x) => x.IsDefault).ThenByAscending((GroupFilter x) => x.GroupId))
			.ToCollection()
			.Do(CheckSelectedGroupFilter)
			.Subscribe();
		// Within 300 ms only the last combination survives, so a burst of changes yields one
		// filter. Thread hops: the workspace filter is updated on the task pool, the active
		// filters on the main thread, and the result is published on the task pool.
		_filterChangedSubscribe = this.WhenAnyValue((FaxListFilterViewModel x) => x.SelectedFolder, (FaxListFilterViewModel x) => x.SelectedTimeFilter, (FaxListFilterViewModel x) => x.SelectedGroupFilter, (FaxListFilterViewModel x) => x.SelectedSorting, CreateFilter)
			.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
			.Throttle(TimeSpan.FromMilliseconds(300.0), scheduler ?? RxApp.TaskpoolScheduler)
			.DistinctUntilChanged()
			.Do(delegate
			{
				UpdateContentFilter();
			})
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.Do(SetActiveFilters)
			.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
			.Subscribe(delegate(FaxListFilter x)
			{
				_filterChanged.OnNext(x);
			});
	}

	protected override void ResetActiveFilter(ActiveFilterViewModel? activeFilterViewModel)
	{
		// After the base reset, the matching selection returns to its default value. That change
		// runs through the filter pipeline and publishes a new filter.
		base.ResetActiveFilter(activeFilterViewModel);
		switch (activeFilterViewModel!.FilterType)
		{
		case FilterType.Sort:
			SelectedSorting = ListSort.None;
			break;
		case FilterType.Folder:
			SelectedFolder = FaxFolder.Inbox;
			break;
		case FilterType.Time:
			SelectedTimeFilter = TimeFilter.All;
			break;
		case FilterType.Group:
			SelectedGroupFilter = GroupFilter.All;
			break;
		}
	}

	private void SetFilterOptions(FaxListWorkspaceFrameContentFilter workspaceFrameContentFilter)
	{
		// If no saved filter is given, the selections keep their default values.
		if (workspaceFrameContentFilter != null)
		{
			SelectedTimeFilter = workspaceFrameContentFilter.TimeFilter;
			SelectedFolder = workspaceFrameContentFilter.Folder;
			SelectedGroupFilter = workspaceFrameContentFilter.GroupFilter;
			SelectedSorting = workspaceFrameContentFilter.Sorting;
		}
	}

	private GroupFilter CreateGroupFilter(OneHubGroupMembership oneHubGroupMembership)
	{
		return new GroupFilter(oneHubGroupMembership.Id, oneHubGroupMembership.Name);
	}

	private void AssignCachedGroupFilter(GroupFilter groupFilter)
	{
		// OnItemAdded runs upstream of the ObserveOn, on whatever thread the group service emits.
		// That is why the assignment goes through DispatcherUtils.Invoke.
		if (_cachedGroupFilter != null && _cachedGroupFilter == groupFilter)
		{
			DispatcherUtils.Invoke((Func<GroupFilter>)(() => SelectedGroupFilter = _cachedGroupFilter));
			_cachedGroupFilter = null;
		}
	}

	private void CacheGroupFilter(GroupFilter groupFilter)
	{
		GroupFilter? selectedGroupFilter = SelectedGroupFilter;
		if (groupFilter != null && groupFilter == selectedGroupFilter)
		{
			_cachedGroupFilter = selectedGroupFilter;
		}
	}

	private void CheckSelectedGroupFilter(IReadOnlyCollection<GroupFilter> groupFilters)
	{
		// Runs after each bound change. If the selection no longer matches any listed option, it
		// falls back to All.
		if (!groupFilters.Any((GroupFilter groupFilter) => SelectedGroupFilter == groupFilter))
		{
			SelectedGroupFilter = GroupFilter.All;
		}
	}

	private FaxListFilter CreateFilter(FaxFolder folder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
	{
		return new FaxListFilter(folder, timeFilter, groupFilter, listSort);
	}

	private void SetActiveFilters(FaxListFilter listFilter)
	{
		// Each chip gets a description only when its value differs from the neutral value:
		// descending order, a folder other than Inbox, or a time filter other than All. Otherwise
		// it gets null.
		UpdateOrRemoveFilter(FilterType.Sort, listFilter.OrderDirection == OneHubOrderDirection.Desc ? ListSort.Descending.GetEnumDescription() : null);
		UpdateOrRemoveFilter(FilterType.Folder, (listFilter.FaxFolder != FaxFolder.Inbox) ? listFilter.FaxFolder.GetEnumDescription() : null);
		UpdateOrRemoveFilter(FilterType.Time, (listFilter.TimeFilter != TimeFilter.All) ? listFilter.TimeFilter.GetEnumDescription() : null);
		UpdateOrRemoveFilter(FilterType.Group, (listFilter.GroupId != "") ? listFilter.GroupName : null);
	}

	private void UpdateContentFilter()
	{
		_workspaceFrameContentFilter.TimeFilter = SelectedTimeFilter;
		_workspaceFrameContentFilter.Sorting = SelectedSorting;
		_workspaceFrameContentFilter.Folder = SelectedFolder;
		_workspaceFrameContentFilter.GroupFilter = SelectedGroupFilter;
	}

	protected override void Dispose(bool disposing)
	{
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
