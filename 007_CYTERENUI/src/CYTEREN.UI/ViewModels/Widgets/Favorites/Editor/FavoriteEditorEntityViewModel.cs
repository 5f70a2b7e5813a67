/*
 * Models one favorite entry in the favorites editor. It holds an editable name, phone number and
 * position alongside the values it was created with, so the change checks can compare the two.
 * Remove, reorder and move-to-category are not carried out here. Commands push requests into
 * replay subjects, and the code subscribing to the public observables acts on them. Move up and
 * move down are enabled from the entry's Position and its owning category's
 * FavoriteViewModelsCount. The context menu is rebuilt on each open and lists every other category
 * from the favorite service.
 */
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public class FavoriteEditorEntityViewModel : DisposableReactiveObject
{
    private readonly IOneHubFavoriteService _oneHubFavoriteService;
    private bool _disposed;
    private readonly string _originName;
    private readonly string _originPhoneNumber;

    /// <summary>
    /// A buffer of one replays the latest request to a subscriber that attaches after the command
    /// fired, so that request is not lost.
    /// </summary>
    private readonly ReplaySubject<Unit> _removeRequestedSubject = new(1);

    private readonly ReplaySubject<int> _positionChangeRequestedSubject = new(1);
    private readonly ReplaySubject<MoveFavoriteVmToAnotherCategoryVmRequest> _moveToGroupRequestedSubject = new(1);

    /// <summary>
    /// Nullable because Dispose drops this reference.
    /// </summary>
    private FavoriteEditorCategoryViewModel? _favoriteCategoryViewModel;
    private readonly int _originPosition;

    #region Events
    public IObservable<Unit> RemoveRequested => _removeRequestedSubject.AsObservable();
    public IObservable<int> PositionChangeRequested => _positionChangeRequestedSubject.AsObservable();
    public IObservable<MoveFavoriteVmToAnotherCategoryVmRequest> MoveToAnotherGroupRequested => _moveToGroupRequestedSubject.AsObservable();
    #endregion

    #region Properties
    public string Id { get; }
    [Reactive] public string Name { get; set; }
    [Reactive] public string PhoneNumber { get; set; }
    public virtual bool IsPhoneNumberEditable => true;
    [Reactive] public int Position { get; set; }
    public ReactiveCommand<Unit, Unit> CommandRemoveFavorite { get; }
    public ReactiveCommand<Unit, Unit> CommandMoveUp { get; }
    public ReactiveCommand<Unit, Unit> CommandMoveDown { get; }
    public ReactiveCommand<string, Unit> CommandMoveToAnotherGroup { get; }
    public ReactiveCommand<object, Unit> CommandOpenContextMenu { get; }
    #endregion

    /// <summary>
    /// All public constructors chain here, so the commands and their can-execute streams exist
    /// before the chained constructor assigns Position. When no service is passed, it is resolved
    /// from Splat's Locator.
    /// </summary>
    private FavoriteEditorEntityViewModel(FavoriteEditorCategoryViewModel favoriteCategoryViewModel, IOneHubFavoriteService? oneHubFavoriteService = null)
    {
        _oneHubFavoriteService = oneHubFavoriteService ?? Locator.Current.GetService<IOneHubFavoriteService>();
        _favoriteCategoryViewModel = favoriteCategoryViewModel;

        // Position counts from 1. Position 2 may move up and emits 1, while Position 1 leaves the
        // command disabled.
        IObservable<bool> canMoveUp = this.WhenAnyValue(x => x.Position).Select(position => position > 1);
        // With 3 entries in the category, Position 2 may move down and emits 3, while Position 3
        // is disabled because 3 > 3 is false.
        IObservable<bool> canMoveDown = this.WhenAnyValue(x => x._favoriteCategoryViewModel.FavoriteViewModelsCount, x => x.Position, (favoriteViewModelsCount, position) => favoriteViewModelsCount > position);

        CommandRemoveFavorite = ReactiveCommand.Create<Unit>(_ => _removeRequestedSubject.OnNext(Unit.Default));
        // Only the target position is emitted. Position itself is not changed here, so a
        // subscriber must reorder the entries and update it.
        CommandMoveUp = ReactiveCommand.Create<Unit>(_ => _positionChangeRequestedSubject.OnNext(Position - 1), canMoveUp);
        CommandMoveDown = ReactiveCommand.Create<Unit>(_ => _positionChangeRequestedSubject.OnNext(Position + 1), canMoveDown);
        // The request carries this instance and the target category id taken from the command
        // parameter.
        CommandMoveToAnotherGroup = ReactiveCommand.Create<string>(anotherFavoriteGroupId => _moveToGroupRequestedSubject.OnNext(new MoveFavoriteVmToAnotherCategoryVmRequest(this, anotherFavoriteGroupId)));
        // Built on each invocation, so the category list and the entries' enabled state reflect
        // the moment the menu opens.
        async Task<List<ContextMenuEntry>> contextMenuEntries()
        {
            return new List<ContextMenuEntry>
            {
                new(LocalizationResource.FavoriteEditorRemoveFavorite, ImageManager.GetImageUri("trash.svg", ImageCategory.Common), CommandRemoveFavorite),
                new(LocalizationResource.CommonMoveUp, ImageManager.GetImageUri("arrow_up.svg", ImageCategory.Common), CommandMoveUp),
                new(LocalizationResource.CommonMoveDown, ImageManager.GetImageUri("arrow_down.svg", ImageCategory.Common), CommandMoveDown),
                new(LocalizationResource.FavoriteEditorMoveToCategory, null, null, null, CreateFavoriteGroupContextMenuEntriesAsync())
            };
        }
        // Hands the command parameter and the local builder function to ContextMenuHelper.
        CommandOpenContextMenu = ReactiveCommand.CreateFromTask<object>(x => ContextMenuHelper.ShowContextMenuAsync(x, contextMenuEntries));
    }

    /// <summary>
    /// Copies the origin values from the other instance as well as the current ones. Change checks
    /// on the new entry therefore still compare against the originally loaded data, not against the
    /// copied edits.
    /// </summary>
    internal FavoriteEditorEntityViewModel(FavoriteEditorCategoryViewModel categoryViewModel, FavoriteEditorEntityViewModel viewModel)
        : this(categoryViewModel)
    {
        _originPosition = viewModel._originPosition;
        _originName = viewModel._originName;
        _originPhoneNumber = viewModel._originPhoneNumber;

        Name = viewModel.Name;
        PhoneNumber = viewModel.PhoneNumber;
        Position = viewModel.Position;
    }

    /// <summary>
    /// Origin and current values start equal, so a freshly built entry reports no changes until
    /// edited.
    /// </summary>
    internal FavoriteEditorEntityViewModel(FavoriteEditorCategoryViewModel categoryViewModel, string id, string name, string phoneNumber, int position)
        : this(categoryViewModel)
    {
        Id = id;
        _originPosition = position;
        _originName = name;
        _originPhoneNumber = phoneNumber;

        Name = name;
        PhoneNumber = phoneNumber;
        Position = position;
    }

    #region Methods
    /// <summary>
    /// The checks below compare origin and current values. String comparison is by value, so typing
    /// a name and then restoring it counts as unchanged.
    /// </summary>
    internal bool IsNameChanged() => _originName != Name;
    internal bool IsPhoneNumberChanged() => _originPhoneNumber != PhoneNumber;
    internal bool IsPositionChanged() => _originPosition != Position;
    #endregion

    #region CreateEntriesAsync
    /// <summary>
    /// Excludes the entry's own category. Each remaining category becomes an entry whose command
    /// parameter is that category's Id, which flows into CommandMoveToAnotherGroup. ToList fixes
    /// the filtered list, and Select projects lazily over it.
    /// </summary>
    private IEnumerable<ContextMenuEntry> CreateFavoriteGroupContextMenuEntriesAsync()
    {
        return _oneHubFavoriteService.GetFavoriteCategories()
            .Where(favoriteGroup => favoriteGroup.Id != _favoriteCategoryViewModel.Id)
            .ToList()
            .Select(favoriteGroup => new ContextMenuEntry(favoriteGroup.Name, null, CommandMoveToAnotherGroup, favoriteGroup.Id));
    }
    #endregion

    /// <summary>
    /// The _disposed flag makes repeat calls skip the release of subjects and commands, while the
    /// base Dispose is still called each time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _removeRequestedSubject.Dispose();
                _positionChangeRequestedSubject.Dispose();
                _moveToGroupRequestedSubject.Dispose();

                CommandRemoveFavorite.Dispose();
                CommandMoveUp.Dispose();
                CommandMoveDown.Dispose();
                CommandMoveToAnotherGroup.Dispose();
                CommandOpenContextMenu.Dispose();

                _favoriteCategoryViewModel = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
