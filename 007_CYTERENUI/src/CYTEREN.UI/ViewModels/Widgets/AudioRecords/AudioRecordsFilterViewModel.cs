/*
 * Keeps an audio-record list filter in step across three places: the time filter and sort chosen
 * in the view, the workspace frame filter object passed in, and the active-filter chips of the
 * base class. Changing either selected property builds a new AudioRecordFilter and writes the
 * selection back to the workspace object. It then refreshes the chips on the main thread and
 * publishes the filter on the task pool through FilterChanged. Removing a chip resets its property
 * to None, which runs the same path again.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.AudioRecord.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.AudioRecords
{
    /// <inheritdoc />
    public class AudioRecordsFilterViewModel : ContentFilterViewModel
    {
        /// <summary>
        /// Shared with the caller; UpdateContentFilter overwrites its TimeFilter and Sorting
        /// whenever the selection changes or the property below is read.
        /// </summary>
        private readonly AudioRecordsWorkspaceFrameContentFilter _workspaceFrameContentFilter;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Buffer of one, so a subscriber that arrives late still gets the latest filter at once.
        /// </summary>
        private readonly ReplaySubject<AudioRecordFilter> _filterChanged = new ReplaySubject<AudioRecordFilter>(1);

        [Reactive]
        public TimeFilter SelectedTimeFilter { get; set; }

        [Reactive]
        public ListSort SelectedSorting { get; set; }

        public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
        {
            get
            {
                // Copies the current selection in before returning, so the object handed out
                // matches the selected properties.
                UpdateContentFilter();
                return _workspaceFrameContentFilter;
            }
        }

        public IObservable<AudioRecordFilter> FilterChanged => _filterChanged;

        private bool _disposed;

        public AudioRecordsFilterViewModel(AudioRecordsWorkspaceFrameContentFilter workspaceFrameContentFilter
            , IScheduler? scheduler = null
        )
        {
            _workspaceFrameContentFilter = workspaceFrameContentFilter;

            // Runs before the subscription so that the first value WhenAnyValue emits on
            // subscribing already carries the stored selection.
            SetFilterOptions(workspaceFrameContentFilter);

            SubscribeSelectedFilter(scheduler);
        }

        private void SubscribeSelectedFilter(IScheduler? scheduler)
        {
            // A supplied scheduler replaces both the main-thread and the task-pool hop, so the
            // whole chain runs on it.
            this.WhenAnyValue(x => x.SelectedTimeFilter, x => x.SelectedSorting, CreateRemoteFilter)
                .Do(_ => UpdateContentFilter())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Do(SetActiveFilters)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(x => _filterChanged.OnNext(x))
                .DisposeWith(_cleanUp);
        }

        /// <inheritdoc />
        protected override void ResetActiveFilter(ActiveFilterViewModel activeFilterViewModel)
        {
            base.ResetActiveFilter(activeFilterViewModel);

            // Setting the property to None lets the pipeline rebuild the filter; SetActiveFilters
            // then passes null for that chip and finds it already removed by the base call.
            switch (activeFilterViewModel.FilterType)
            {
                case FilterType.Sort:
                    SelectedSorting = ListSort.None;
                    break;
                case FilterType.Time:
                    SelectedTimeFilter = TimeFilter.None;
                    break;
            }
        }

        private void SetFilterOptions(AudioRecordsWorkspaceFrameContentFilter workspaceFrameContentFilter)
        {
            if (workspaceFrameContentFilter == null)
                return;

            SelectedTimeFilter = workspaceFrameContentFilter.TimeFilter;
            SelectedSorting = workspaceFrameContentFilter.Sorting;
        }

        private AudioRecordFilter CreateRemoteFilter(TimeFilter timeFilter, ListSort listSort)
        {
            return new AudioRecordFilter(
                timeFilter: timeFilter,
                listSort: listSort
            );
        }

        private void SetActiveFilters(AudioRecordFilter listFilter)
        {
            // A sort chip appears only for ascending order, and its text is always the TimeAsc
            // description; any other direction removes it.
            UpdateOrRemoveFilter(
                type: FilterType.Sort,
                text: listFilter.OrderDirection == OneHubOrderDirection.ASC
                    ? ListSort.TimeAsc.GetEnumDescription()
                    : null
            );

            // A null text for TimeFilter.None removes the time chip, while any other value adds or
            // replaces it with that value's description.
            UpdateOrRemoveFilter(
                type: FilterType.Time,
                text: listFilter.TimeFilter != TimeFilter.None
                    ? listFilter.TimeFilter.GetEnumDescription()
                    : null
            );
        }

        private void UpdateContentFilter()
        {
            _workspaceFrameContentFilter.TimeFilter = SelectedTimeFilter;
            _workspaceFrameContentFilter.Sorting = SelectedSorting;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
