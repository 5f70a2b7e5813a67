/*
 * Backs the favorites widget by reading favorite groups from the favorite service and flattening
 * every group's favorites into one sorted, bound list of FavoriteViewModel items. It also exposes
 * a throttled signal whenever a group's position changes. Each favorite becomes a view model
 * asynchronously according to its content kind (user, group or direct call), and entries that
 * cannot be built are dropped. A command opens the favorite editor dialog, and disposal tears down
 * the list subscription and that command.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites;

public class FavoritesViewModel : WidgetViewModel
{
    private readonly IDialogService _dialogService;
    private readonly IEntityDetailsFactory _entityDetailsFactory;
    /// <summary>
    /// Guards Dispose so the subscription and command are released only once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Filled by Bind in the constructor and changed only by the pipeline on the UI scheduler; the
    /// view gets it read-only through Favorites.
    /// </summary>
    private readonly ReadOnlyObservableCollection<FavoriteViewModel> _favorites;
    private readonly IDisposable _favoritesSubscribe;

    public FavoritesViewModel(
        IOneHubFavoriteService? oneHubFavoriteService = null,
        IDialogService? dialogService = null,
        IEntityDetailsFactory? entityDetailsFactory = null,
        IScheduler? scheduler = null)
    {
        Tracking.TrackMetrics("WidgetType", "Favorites");

        // Injected dependencies win; otherwise each is resolved from the Splat locator.
        _dialogService = dialogService ??
            Locator.Current.GetService<IDialogService>()!;
        _entityDetailsFactory = entityDetailsFactory ??
            Locator.Current.GetService<IEntityDetailsFactory>()!;

        oneHubFavoriteService ??= Locator.Current.GetService<IOneHubFavoriteService>()!;
        
        // Emits Unit whenever any group's PositionChanged fires; bursts within 16 ms collapse into
        // one signal delivered on the UI scheduler, and Publish/RefCount shares a single upstream
        // subscription among all subscribers.
        RequestFavoritesViewRefresh =
            oneHubFavoriteService.Connect()
                .MergeMany(favoriteGroup => favoriteGroup.PositionChanged.Select(_ => Unit.Default))
                .Throttle(TimeSpan.FromMilliseconds(16), scheduler ?? RxApp.TaskpoolScheduler)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Publish()
                .RefCount();

        // Each group's Favorites collection becomes a change set of favorite/group pairs, so every
        // item keeps its group. Items are converted to view models asynchronously and null results
        // are dropped. The list re-sorts whenever a view model's Position changes, by group
        // position first and then by position inside the group. It is bound on the UI scheduler,
        // and DisposeMany disposes view models as they leave the list. A supplied scheduler
        // replaces both the task pool and UI schedulers.
        _favoritesSubscribe = oneHubFavoriteService.Connect()
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .MergeManyChangeSets(favoriteGroup => favoriteGroup.Favorites.AsObservableChangeSet().Transform(favorite => new
            {
                Favorite = favorite,
                FavoriteGroup = favoriteGroup
            }))
            .TransformAsync(
                async flattenFavorite => await CreateFavoriteViewModelAsync(flattenFavorite.Favorite, flattenFavorite.FavoriteGroup))
            .Filter(vm => vm != null!)
            .AutoRefresh(vm => vm.Position)
            .Sort(SortExpressionComparer<FavoriteViewModel>
                .Ascending(vm => vm.GroupPosition)
                .ThenByAscending(vm => vm.Position))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _favorites)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in favorites observable pipeline");

        CommandOpenFavoriteEditorDialog =
            ReactiveCommand.Create(
                OpenFavoriteEditorDialog);
    }

    public ReadOnlyObservableCollection<FavoriteViewModel> Favorites => _favorites;

    public IObservable<Unit> RequestFavoritesViewRefresh { get; }

    public ReactiveCommand<Unit, Unit> CommandOpenFavoriteEditorDialog { get; }

    /// <summary>
    /// Hides the base class's AttachableInfo with this widget's title, icon, docking type and its
    /// default and minimal size.
    /// </summary>
    public new static AttachableInfo AttachableInfo { get; } = new AttachableInfo
    {
        Title                           = LocalizationResource.CommonFavorites,
        IconName                        = "star.svg",
        ImageCategory                   = Various.ImageCategory.Common,
        WorkspaceFrameContentType       = WorkspaceFrameContentType.Favorites,
        AttachableGroup                 = AttachableGroup.Telephony,
        AttachableType                  = CYTEREN.UI.Controls.AttachableType.Docking,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType   = null,
        DefaultHeight                   = 6,
        DefaultWidth                    = 4,
        MinimalHeight                   = 3,
        MinimalWidth                    = 2
    };

    /// <summary>
    /// Dispatches on the favorite's content type. Unknown content yields null, and any thrown
    /// exception is logged and also yields null, so one bad favorite is filtered out instead of
    /// faulting the whole pipeline.
    /// </summary>
    private async Task<FavoriteViewModel?> CreateFavoriteViewModelAsync(
        OneHubFavorite            favorite,
        OneHubFavoriteGroup       favoriteGroup)
    {
        try
        {
            switch (favorite.Content)
            {
                case OneHubUserFavoriteContent userFavoriteContent:
                    return await CreateUserFavoriteViewModelAsync(favoriteGroup, favorite, userFavoriteContent);

                case { } oneHubGroupFavoriteContent when oneHubGroupFavoriteContent is OneHubGroupFavoriteContent groupFavoriteContent:
                    return await CreateGroupFavoriteViewModel(favoriteGroup, favorite, groupFavoriteContent);

                case OneHubDirectCallFavoriteContent directCallFavoriteContent:
                    return CreateDirectCallFavoriteViewModel(favoriteGroup, favorite, directCallFavoriteContent);

                default:
                    return null;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Returns null when no user details are found for the id; the pipeline then filters that entry
    /// out.
    /// </summary>
    private async Task<FavoriteViewModel?> CreateUserFavoriteViewModelAsync(
        OneHubFavoriteGroup       favoriteGroup,
        OneHubFavorite            favorite, 
        OneHubUserFavoriteContent oneHubUserFavoriteContent)
    {
        UserDetails? userDetails =
            await _entityDetailsFactory.CreateUserDetailsByUserIdAsync(oneHubUserFavoriteContent.User.Id);

        return userDetails == null
            ? null
            : new FavoriteViewModel(favoriteGroup, favorite, userDetails);
    }

    /// <summary>
    /// Returns null when no group details are found for the id; the pipeline then filters that
    /// entry out.
    /// </summary>
    private async Task<FavoriteViewModel?> CreateGroupFavoriteViewModel(
        OneHubFavoriteGroup        favoriteGroup,
        OneHubFavorite              favorite,
        OneHubGroupFavoriteContent oneHubGroupFavoriteContent)
    {
        GroupDetails? groupDetails =
            await _entityDetailsFactory.CreateGroupDetailsAsync(oneHubGroupFavoriteContent.Group.Id);

        return groupDetails == null
            ? null
            : new FavoriteViewModel(favoriteGroup, favorite, groupDetails);
    }

    /// <summary>
    /// Needs no lookup because the phone number from the content is enough, so this path never
    /// returns null.
    /// </summary>
    private FavoriteViewModel CreateDirectCallFavoriteViewModel(
        OneHubFavoriteGroup               favoriteGroup,
        OneHubFavorite                    favorite,
        OneHubDirectCallFavoriteContent directCallFavoriteContent)
    {
        return new FavoriteViewModel(favoriteGroup, favorite, directCallFavoriteContent.PhoneNumber);
    }

    private void OpenFavoriteEditorDialog()
    {
        _dialogService.Show<FavoriteEditorViewModel>("FavoriteEditorViewModel");
    }

    /// <summary>
    /// The flag makes the cleanup run once, but base.Dispose is still called on every invocation.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _favoritesSubscribe?.Dispose();
                CommandOpenFavoriteEditorDialog?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
