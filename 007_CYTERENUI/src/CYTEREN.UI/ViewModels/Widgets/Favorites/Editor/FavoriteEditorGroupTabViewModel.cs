/*
 * Lets the user search groups and pick one or more of them. A typed term is debounced and sent to
 * the group service. The results fill a SourceList, which is sorted by name and bound to Groups on
 * the UI scheduler. Picks live in SelectedGroups and are toggled by a command. Their count feeds
 * SelectedGroupsCount and a validation rule requiring at least one pick. When the view
 * deactivates, the term and picks are reset, and the view is asked through ClearSelection to clear
 * its own selection.
 */
using System.Reactive;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public class FavoriteEditorGroupTabViewModel : DisposableReactiveValidationObject, IActivatableViewModel
{
    private readonly IOneHubGroupService _oneHubGroupService;
    private bool _disposed;

    /// <summary>
    /// Holds the long-lived subscriptions created in the constructor, released together in Dispose.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<OneHubGroup> _groups;
    private readonly SourceList<OneHubGroup> _groupSource = new();
    [Reactive] public string SearchTerm { get; set; }
    [ObservableAsProperty] public int SelectedGroupsCount { get; }
    public ObservableCollection<OneHubGroup> SelectedGroups { get; set; } = new();
    public ReadOnlyObservableCollection<OneHubGroup> Groups => _groups;
    public Interaction<Unit, Unit> ClearSelection { get; } = new();
    public ReactiveCommand<OneHubGroup, Unit> CommandToggleSelection { get; }
    public ViewModelActivator Activator { get; } = new();

    /// <summary>
    /// The scheduler parameter lets callers replace the main-thread scheduler used for binding
    /// Groups.
    /// </summary>
    public FavoriteEditorGroupTabViewModel(IOneHubGroupService oneHubGroupService = null, IScheduler scheduler = null)
    {
        _oneHubGroupService = ValidateUtils.EnsureService(oneHubGroupService);

        // The disposable runs on deactivation, so ResetAsync fires then. Disposable.Create takes
        // an Action, so the async lambda is not awaited by anyone.
        this.WhenActivated(disposable => Disposable
            .Create(async () => await ResetAsync())
            .DisposeWith(disposable)
        );

        // Every term change clears the results first, so terms shorter than 2 characters leave the
        // list empty. For example, "a" only clears, while "ab" searches after 250 ms without
        // further typing. TakeUntil drops a response whose term is no longer current, Catch turns
        // a failed search into no results so the pipeline keeps running, and Switch follows only
        // the newest search.
        this
            .WhenAnyValue(x => x.SearchTerm)
            .Do(_ => _groupSource.Clear())
            .Where(searchTerm => searchTerm?.Length >= 2)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .Select(searchTerm => Observable.FromAsync(() => SearchGroupsAsync(searchTerm))
                .TakeUntil(this.WhenAnyValue(x => x.SearchTerm).Where(term => term != searchTerm))
                .Catch(Observable.Empty<List<OneHubGroup>>()))
            .Switch()
            .Subscribe(groups => _groupSource.AddRange(groups))
            .DisposeWith(_cleanUp);

        // ObserveOn sits before Bind so Groups is changed on the chosen scheduler.
        _groupSource
            .Connect()
            .Sort(SortExpressionComparer<OneHubGroup>.Ascending(user => user.Name))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _groups)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Emits only when SelectedGroups changes, with no initial value. SelectedGroupsCount
        // therefore keeps its default of 0 until the first change.
        IObservable<EventPattern<System.Collections.Specialized.NotifyCollectionChangedEventArgs>> selectedGroupsCountChangedObservable = Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
           e => SelectedGroups.CollectionChanged += e,
           e => SelectedGroups.CollectionChanged -= e);

        selectedGroupsCountChangedObservable
            .Select(_ => SelectedGroups.Count)
            .ToPropertyEx(this, x => x.SelectedGroupsCount)
            .DisposeWith(_cleanUp);

        // StartWith supplies the starting validity, false for an empty selection, since the event
        // stream has none of its own.
        this
            .ValidationRule(selectedGroupsCountChangedObservable
                    .Select(_ => SelectedGroups.Count != 0)
                    .StartWith(SelectedGroups.Count > 0),
                "You have to select at least one group.")
            .DisposeWith(_cleanUp);

        CommandToggleSelection = ReactiveCommand.Create<OneHubGroup>(ToggleSelection);
    }

    #region Commands
    /// <summary>
    /// Contains and Remove rely on OneHubGroup's equality, so the same group passed twice adds and
    /// then removes it.
    /// </summary>
    private void ToggleSelection(OneHubGroup group)
    {
        if (SelectedGroups.Contains(group))
        {
            SelectedGroups.Remove(group);
            return;
        }

        SelectedGroups.Add(group);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Clearing SearchTerm also empties the results through the search pipeline.
    /// </summary>
    internal async Task ResetAsync()
    {
        SearchTerm = string.Empty;

        SelectedGroups.Clear();

        // Handle throws when no handler is registered. Catch turns that into a plain Unit, so a
        // reset without a bound view still completes.
        await ClearSelection.Handle(default).Catch(Observable.Return(default(Unit)));
    }

    private async Task<List<OneHubGroup>> SearchGroupsAsync(string searchTerm)
    {
        // One term is matched against both the name and the code search types.
        return await _oneHubGroupService.SearchGroupsAsync(searchTerm, OneHubGroupSearchType.Name,
            OneHubGroupSearchType.Code
        );
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();

                CommandToggleSelection?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
