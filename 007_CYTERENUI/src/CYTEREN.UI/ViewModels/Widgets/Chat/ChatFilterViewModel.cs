using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.Models.Chat;
using CYTEREN.UI.Models.Filter;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.ViewModels.Widgets.Chat
{
    /// <summary>
    /// The ViewModel for the Filterwidget.
    /// </summary>
    public class ChatFilterViewModel : ContentFilterViewModel
    {
        #region fields

        private bool _disposed;
        private readonly IDisposable _filterChangedSubscribe;
        private readonly IDisposable _showFilterButtonSubscribe;
        private readonly ChatWorkspaceFrameContentFilter _workspaceFrameContentFilter;

        #endregion


        #region constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ChatFilterViewModel" /> class.
        /// </summary>
        /// <param name="workspaceFrameContentFilter">The workspaceFrameContentFilter.</param>
        /// <param name="scheduler">The scheduler.</param>
        public ChatFilterViewModel(
            ChatWorkspaceFrameContentFilter workspaceFrameContentFilter, IScheduler? scheduler = null)
        {
            _workspaceFrameContentFilter = workspaceFrameContentFilter;
            // Builds a filter from the term and the mode, waits for 300 ms of quiet and drops a
            // filter equal to the previous one. After that only filters with an empty term get
            // through. A non-empty term therefore reaches FilterChanged only through
            // CommandStartSearch. Clearing the box, or changing the mode while the box is empty,
            // publishes on its own.
            _filterChangedSubscribe = ReactiveUI.WhenAnyMixin.WhenAnyValue(this, x => x.SearchTerm, x => x.ChatSearchMode,
                    (searchTerm, chatSearchMode) => CreateFilter(searchTerm, chatSearchMode))
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .DistinctUntilChanged()
                .Where(chatFilter => string.IsNullOrEmpty(chatFilter.SearchTerm))
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(chatFilter => { _filterChanged.OnNext(chatFilter); });
            // The filter button is hidden only in Session mode. The cast to bool? matches the
            // nullable property.
            _showFilterButtonSubscribe = this.WhenAnyValue(x => x.ChatSearchMode)
                .Select(chatSearchMode => (bool?)(chatSearchMode != ChatSearchMode.Session))
                .ToPropertyEx(this, x => x.ShowFilterButton);
            // Publishes the current term and mode at once, with no throttle and no duplicate
            // check, so pressing search again repeats the same search.
            CommandStartSearch = ReactiveCommand.Create(() =>
            {
                _filterChanged.OnNext(CreateFilter(SearchTerm, ChatSearchMode));
            });
        }

        private ChatFilter CreateFilter(string searchTerm, ChatSearchMode chatSearchMode)
        {
            return new ChatFilter(searchTerm, chatSearchMode);
        }

        #endregion

        #region properties

        /// <summary>
        ///     Gets the filter text.
        /// </summary>
        [Reactive] public string SearchTerm { get; set; }

        /// <summary>
        /// Gets the filter mode.
        /// </summary>
        [Reactive] public ChatSearchMode ChatSearchMode { get; set; }

        /// <summary>
        /// Gets the search command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandStartSearch { get; }

        /// <summary>
        /// Gets the search command the search box's enter key runs.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandExecuteSearch => CommandStartSearch;

        /// <summary>
        /// Gets or sets whether the search box is open.
        /// </summary>
        [Reactive] public bool? ShowSearchTextBox { get; set; }

        /// <summary>
        /// Gets whether a search mode other than the current session's is chosen.
        /// </summary>
        [ObservableAsProperty] public bool? ShowFilterButton { get; }

        /// <summary>
        /// Gets the search modes to choose from.
        /// </summary>
        public ChatSearchMode[] ChatSearchModes { get; } = Enum.GetValues<ChatSearchMode>();

        /// <summary>
        ///     Gets the workspaceFrameContentFilter.
        /// </summary>
        public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter => _workspaceFrameContentFilter;

        /// <summary>
        /// Holds the last filter and replays it to each new subscriber, so a late subscriber still
        /// gets the current filter.
        /// </summary>
        private readonly ReplaySubject<ChatFilter> _filterChanged = new(1);

        /// <summary>
        ///     Observes all filter updates.
        /// </summary>
        public IObservable<ChatFilter> FilterChanged => _filterChanged.AsObservable();

        #endregion


        #region methods

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The subscriptions end before the subject is disposed, so no pipeline can
                    // push into a disposed subject.
                    _filterChangedSubscribe?.Dispose();
                    _showFilterButtonSubscribe?.Dispose();
                    _filterChanged?.Dispose();
                    CommandStartSearch?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
