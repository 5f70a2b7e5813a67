/*
 * Holds the voicemail list's folder, time, group and sort selections, and publishes them as one
 * combined filter. The constructor first copies the saved workspace filter into the selections. It
 * then wires two pipelines. The first turns mailbox changes into group filters, merges in an "All"
 * entry and binds a sorted list on the main thread. The second watches the four selections, waits
 * for them to settle, writes them back to the workspace filter, refreshes the active filter
 * entries and emits on FilterChanged. Disposing stops both pipelines.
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
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Localization;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Utils;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Voicemails
{
	public class VoicemailsFilterViewModel : ContentFilterViewModel
	{
		private bool _disposed;

		/// <summary>
		/// Replays the latest filter, so a late subscriber to FilterChanged receives it at once.
		/// </summary>
		private readonly ISubject<VoicemailsFilter> _filterChanged = new ReplaySubject<VoicemailsFilter>(1);
		private readonly IDisposable _filterChangedSubscribe;
		private readonly IDisposable _groupFiltersSubscribe;

		private readonly VoiceListWorkspaceFrameContentFilter _workspaceFrameContentFilter;

		/// <summary>
		/// A new GUID per instance, so no two instances share this value.
		/// </summary>
		public string FolderGroupName { get; } = Guid.NewGuid().ToString();

		private readonly ReadOnlyObservableCollection<GroupFilter> _groupFilters;
		/// <summary>
		/// Holds the selected group while its mailbox is absent from the list, and is cleared once
		/// an equal group is added back.
		/// </summary>
		private GroupFilter _cachedGroupFilter;

		[Reactive]
		public TimeFilter SelectedTimeFilter { get; set; }

		[Reactive]
		public ListSort SelectedSorting { get; set; }

		[Reactive]
		public VoicemailFolder SelectedFolder { get; set; }

		[Reactive]
		public GroupFilter SelectedGroupFilter { get; set; }

		public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
		{
			get
			{
				// Syncs the selections before returning, so callers see current values even inside
				// the 300 ms throttle window.
				UpdateContentFilter();
				return _workspaceFrameContentFilter;
			}
		}

		public IObservable<VoicemailsFilter> FilterChanged => _filterChanged.AsObservable();

		public ReadOnlyObservableCollection<GroupFilter> GroupFilters => _groupFilters;

		public VoicemailsFilterViewModel(VoiceListWorkspaceFrameContentFilter workspaceFrameContentFilter,
			IOneHubVoicemailService oneHubVoicemailService = null,
			IScheduler scheduler = null)
		{
			oneHubVoicemailService ??= Splat.Locator.Current.GetService<IOneHubVoicemailService>();
			_workspaceFrameContentFilter = workspaceFrameContentFilter;
			// Seeding runs before WhenAnyValue subscribes, so the restored values form the first
			// emitted filter.
			SetFilterOptions(workspaceFrameContentFilter);

			// The one-item list keeps "All" in the collection whatever the service reports, and
			// every item is keyed by GroupId.
			var listGroupFilter = Observable.Merge(
				oneHubVoicemailService.ConnectMailboxes().RemoveKey()
					.Transform(CreateGroupFilter)
					.OnItemAdded(AssignCachedGroupFilter)
					.OnItemRemoved(CacheGroupFilter),
				new List<GroupFilter> { GroupFilter.All }.AsObservableChangeSet())
				.AddKey(x => x.GroupId);

			_groupFiltersSubscribe = listGroupFilter
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.SortAndBind(out _groupFilters, SortExpressionComparer<GroupFilter>
					.Descending(x => x.IsDefault).ThenByAscending(x => x.GroupId))
				.ToCollection()
				.Do(CheckSelectedGroupFilter)
				.Subscribe();

			_filterChangedSubscribe = this.WhenAnyValue(x => x.SelectedFolder,
				x => x.SelectedTimeFilter,
				x => x.SelectedGroupFilter,
				x => x.SelectedSorting,
				CreateRemoteFilter)
				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.Throttle(TimeSpan.FromMilliseconds(300), scheduler ?? RxApp.TaskpoolScheduler)
				.DistinctUntilChanged()
				.Do(_ => UpdateContentFilter())
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Do(SetActiveFilters)
				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.Do(x => _filterChanged.OnNext(x))
				.Subscribe();
		}

		protected override void ResetActiveFilter(ActiveFilterViewModel activeFilterViewModel)
		{
			// Resetting a selection feeds the change pipeline, which then recomputes the active
			// filter entries.
			base.ResetActiveFilter(activeFilterViewModel);

			switch (activeFilterViewModel.FilterType)
			{
				case FilterType.Sort:
                    SelectedSorting = ListSort.Default;
					break;
				case FilterType.Folder:
                    SelectedFolder = VoicemailFolder.All;
					break;
				case FilterType.Time:
                    SelectedTimeFilter = TimeFilter.None;
					break;
                case FilterType.Group:
                    SelectedGroupFilter = GroupFilter.All;
                    break;
            }
		}

		private void SetFilterOptions(VoiceListWorkspaceFrameContentFilter workspaceFrameContentFilter)
		{
			if (workspaceFrameContentFilter == null)
				return;

			SelectedTimeFilter = workspaceFrameContentFilter.TimeFilter;
			SelectedSorting = workspaceFrameContentFilter.Sorting;
			SelectedFolder = workspaceFrameContentFilter.Folder;
			SelectedGroupFilter = workspaceFrameContentFilter.GroupFilter;
		}

		private GroupFilter CreateGroupFilter(OneHubMailbox mailbox)
			=> new(mailbox.Id, mailbox.Name);

		private void AssignCachedGroupFilter(GroupFilter groupFilter)
		{
			if (_cachedGroupFilter is null) return;
			// Restores only when the added group equals the one cached on removal.
			if(_cachedGroupFilter != groupFilter) return;

			DispatcherUtils.Invoke(() => SelectedGroupFilter = _cachedGroupFilter);
			_cachedGroupFilter = null;
		}

		private void CacheGroupFilter(GroupFilter groupFilter)
		{
			// Read before the checks, so the comparison uses the selection as it stood when the
			// removal arrived.
			var currentGroupFilter = SelectedGroupFilter;

			if (groupFilter is null) return;
			if(groupFilter != currentGroupFilter) return;

			_cachedGroupFilter = currentGroupFilter;
		}

		private void CheckSelectedGroupFilter(IReadOnlyCollection<GroupFilter> groupFilters)
		{
			// A removal that cached the selection also triggers this fallback to All, and
			// AssignCachedGroupFilter restores it if the group returns.
			if(groupFilters.Any(groupFilter => SelectedGroupFilter == groupFilter)) return;

			SelectedGroupFilter = GroupFilter.All;
		}

		private VoicemailsFilter CreateRemoteFilter(VoicemailFolder folder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
			=> new VoicemailsFilter(folder, timeFilter, groupFilter, listSort);

		private void SetActiveFilters(VoicemailsFilter listFilter)
		{
			// Each call passes a label only when that filter departs from its neutral value, and
			// null otherwise. A sort entry appears only for descending order and shows the
			// description of ListSort.Newer.
			UpdateOrRemoveFilter(FilterType.Sort, listFilter.OrderDirection == OneHubOrderDirection.Descending ? ListSort.Newer.GetEnumDescription() : null);
			UpdateOrRemoveFilter(FilterType.Folder, listFilter.VoicemailFolder != VoicemailFolder.All ? listFilter.VoicemailFolder.GetEnumDescription() : null);
			UpdateOrRemoveFilter(FilterType.Time, listFilter.TimeFilter != TimeFilter.None ? listFilter.TimeFilter.GetEnumDescription() : null);
			// An empty GroupId yields null here, and otherwise the group's name is shown.
			UpdateOrRemoveFilter(FilterType.Group, listFilter.GroupId != string.Empty ? listFilter.GroupName : null);
		}


		private void UpdateContentFilter()
		{
			// Writes into the shared object in place rather than replacing it, so holders of the
			// reference see the update.
			_workspaceFrameContentFilter.TimeFilter = SelectedTimeFilter;
			_workspaceFrameContentFilter.Sorting = SelectedSorting;
			_workspaceFrameContentFilter.Folder = SelectedFolder;
			_workspaceFrameContentFilter.GroupFilter = SelectedGroupFilter;
		}

		protected override void Dispose(bool disposing)
		{
			// Releases the subscriptions at most once, even if Dispose is called again.
			if (!_disposed)
			{
				if (disposing)
				{
					_filterChangedSubscribe?.Dispose();
					_groupFiltersSubscribe?.Dispose();
				}

				_disposed = true;
			}
			// The base class is called on every call to Dispose, whether or not this instance was
			// already disposed.
			base.Dispose(disposing);
		}
	}
}
