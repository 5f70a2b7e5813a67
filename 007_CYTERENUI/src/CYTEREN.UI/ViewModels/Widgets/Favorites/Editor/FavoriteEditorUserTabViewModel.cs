/*
 * Drives a user-picker tab. Typing a search term of at least two characters starts a throttled
 * service search, and its results go into a source list that is sorted by name and bound to Users
 * on the UI scheduler. Users toggled through the command build up in SelectedUsers, whose change
 * events feed a count property and a rule requiring at least one selection. Deactivation resets
 * the term and the selection and asks the view to clear its own selection.
 */
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.UI.Models;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public class FavoriteEditorUserTabViewModel : DisposableReactiveValidationObject, IActivatableViewModel
{
    private readonly IOneHubUserService _oneHubUserService;

    private bool _disposed;
    private readonly ReadOnlyObservableCollection<OneHubUser> _users;
    private readonly CompositeDisposable _cleanUp = new();
    private readonly SourceList<OneHubUser> _userSource = new();

    [Reactive]
    public string SearchTerm { get; set; }

    public ObservableCollection<OneHubUser> SelectedUsers { get; set; } = [];

    [ObservableAsProperty]
    public int SelectedUsersCount { get; }

    /// <summary>
    /// Gets a readonly filtered observable collection of users associated with the view model.
    /// The collection is filtered based on the search term.
    /// </summary>
    public ReadOnlyObservableCollection<OneHubUser> Users => _users;

    public ReactiveCommand<OneHubUser, Unit> CommandToggleSelection { get; }

    #region Interactions

    public Interaction<Unit, Unit> ClearSelection { get; } = new();

    #endregion

    public ViewModelActivator Activator { get; } = new();

    public FavoriteEditorUserTabViewModel(IOneHubUserService oneHubUserService = null, IScheduler scheduler = null)
    {
        // When nothing is injected, the service comes from the Splat locator.
        _oneHubUserService = oneHubUserService ?? Locator.Current.GetService<IOneHubUserService>();

        this.WhenActivated(disposable =>
        {
            // The reset runs when the activation scope is disposed, that is, on deactivation, and
            // the async lambda is not awaited.
            Disposable.Create(async () => await ResetAsync()).DisposeWith(disposable);
        });

        // Every term change clears the results first, so a short or empty term leaves the list
        // empty. For example, "a" only clears, while "ab" searches after 250 ms of quiet.
        // TakeUntil drops a pending search once the term changes again, and a failed search yields
        // an empty list so the pipeline keeps running.
        this.WhenAnyValue(x => x.SearchTerm)
            .Do(_ => _userSource.Clear())
            .Where(searchTerm => searchTerm?.Length >= 2)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .SelectMany(searchTerm => Observable.FromAsync(() => SearchUsersAsync(searchTerm))
                .Catch(Observable.Return(new List<OneHubUser>()))
                .TakeUntil(this.WhenAnyValue(x => x.SearchTerm).Skip(1)))
            .Subscribe(_userSource.AddRange)
            .DisposeWith(_cleanUp);

        _userSource
            .Connect()
            .Sort(SortExpressionComparer<OneHubUser>.Ascending(user => user.Name))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _users)
            .Subscribe()
            .DisposeWith(_cleanUp);

        var eventPattern = Observable
            .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h => SelectedUsers.CollectionChanged += h, h => SelectedUsers.CollectionChanged -= h);

        _ = eventPattern
            .Select(_ => SelectedUsers.Count)
            .ToPropertyEx(this, x => x.SelectedUsersCount)
            .DisposeWith(_cleanUp);

        // StartWith supplies the initial validity, because the change events fire only once the
        // collection changes.
        _ = this.ValidationRule(eventPattern.Select(_ => SelectedUsers.Count != 0).StartWith(SelectedUsers.Count > 0), "You have to select at least one user.")
            .DisposeWith(_cleanUp);

        CommandToggleSelection = ReactiveCommand.Create<OneHubUser>(ToggleSelection);
    }

    internal async Task ResetAsync()
    {
        SearchTerm = string.Empty;
        SelectedUsers.Clear();

        // Catch lets the reset finish even when no view handles the interaction.
        _ = await ClearSelection
            .Handle(Unit.Default)
            .Catch(Observable.Return(Unit.Default));
    }

    private async Task<List<OneHubUser>> SearchUsersAsync(string searchTerm)
    {
        return await _oneHubUserService
            .SearchUsersAsync(searchTerm, OneHubUserSearchType.UserNumber, OneHubUserSearchType.Name);
    }

    private void ToggleSelection(OneHubUser user)
    {
        // Contains and Remove find the user through its equality, so a toggle with an equal
        // instance removes the stored one.
        if (SelectedUsers.Contains(user))
        {
            _ = SelectedUsers.Remove(user);
        }
        else
        {
            SelectedUsers.Add(user);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls release the subscriptions and command only once.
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
