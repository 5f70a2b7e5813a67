/*
 * Drives a dialog for editing favorite categories and the favorites inside them. Categories are
 * loaded from the favorite service into a DynamicData source list, which is kept sorted by
 * Position, bound to the view, and counted. Edits stay in memory: removals, moves, renames and
 * additions are recorded on the view models and in two id sets. On submit the edits are sent to
 * the service in a fixed order: deletions first, then creations, renames and moves. Three tab view
 * models supply users, groups or a direct-call entry for the selected category, and the current
 * Mode decides which tab is used.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using Splat;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public class FavoriteEditorViewModel : ValidateDialogViewModel
{
	#region Dialog Properties
		
	public override DialogType DialogType => DialogType.OverlappedClose;
	
	public override DialogProperties? DialogProperties => new()
	{
		Title = LocalizationResource.CommonFavoritesEdit,
		Width = 935,
		Height = 720
	};

	#endregion
	
	#region Properties

	/// <summary>
	/// Picks which tab CommandAddFavorites reads from, and whose validation context gates that
	/// command.
	/// </summary>
	[Reactive]
	public FavoriteEditorMode Mode { get; set; }

	/// <summary>
	/// Target category for newly added favorites; the constructor pipeline fills it with the
	/// lowest-position category while it is null.
	/// </summary>
	[Reactive]
	public FavoriteEditorCategoryViewModel SelectedFavoriteCategoryViewModel { get; set; }
	
	[Reactive]
	public bool IsPopupAddCategoryOpen { get; set; }
	
	[Reactive]
	public string CategoryNameToBeAdded { get; set; }

	/// <summary>
	/// Fed by the Count at the end of the source-list pipeline, so it changes whenever categories
	/// are added or removed.
	/// </summary>
	[ObservableAsProperty]
	public int CategoryViewModelsCount { get; }
	
	public FavoriteEditorUserTabViewModel UserTabViewModel { get; }
	public FavoriteEditorGroupTabViewModel GroupTabViewModel { get; }
	public FavoriteEditorDirectCallTabViewModel DirectCallTabViewModel { get; }
	public FavoriteEditorDropHandler FavoriteEditorDropHandler { get; }
	public ReadOnlyObservableCollection<FavoriteEditorCategoryViewModel> FavoriteCategoryViewModels
		=> _favoriteCategoryViewModels;

	#endregion
	
	#region Reactive Commands

	public ReactiveCommand<Unit, FavoriteEditorCategoryViewModel> CommandAddFavoriteCategory { get; }
	public ReactiveCommand<Unit, Unit> CommandAddFavorites { get; }

	#endregion
	
	#region Interactions

	/// <summary>
	/// Interacts with <see cref="FavoriteEditor"/> view to scroll the newly added category to the bottom.
	/// </summary>
	public Interaction<Unit, Unit> ScrollToBottom { get; } = new();
	
	#endregion
	
	#region Members - Privates

	private readonly IOneHubFavoriteService _oneHubFavoriteService;
	private readonly CompositeDisposable _cleanUp = new();
	private readonly SourceList<FavoriteEditorCategoryViewModel> _favoriteCategorySource = new();
	private readonly ReadOnlyObservableCollection<FavoriteEditorCategoryViewModel> _favoriteCategoryViewModels;
	/// <summary>
	/// Ids of already saved categories that were removed in the dialog; DeleteCategoriesAsync
	/// deletes them on submit. A set, so a repeated removal is stored once.
	/// </summary>
	private readonly HashSet<string> _removedFavoriteCategories = new();
	/// <summary>
	/// Ids of already saved categories whose position change was requested; only these are sent to
	/// MoveFavoriteCategoryAsync.
	/// </summary>
	private readonly HashSet<string> _movedFavoriteCategories = new();
	private bool _disposed;

	#endregion

	#region Construction

	/// <summary>
	/// Both dependencies are optional; a missing service is resolved from the Splat locator and a
	/// missing scheduler becomes the main-thread scheduler.
	/// </summary>
	public FavoriteEditorViewModel(IOneHubFavoriteService? oneHubFavoriteService = null,
		IScheduler? scheduler = null)
	{
		_oneHubFavoriteService = oneHubFavoriteService ?? Locator.Current.GetService<IOneHubFavoriteService>()!;

		UserTabViewModel = new FavoriteEditorUserTabViewModel();
		GroupTabViewModel = new FavoriteEditorGroupTabViewModel();
		DirectCallTabViewModel = new FavoriteEditorDirectCallTabViewModel();
		FavoriteEditorDropHandler = new FavoriteEditorDropHandler();

		// Runs before Bind assigns _favoriteCategoryViewModels, so FavoriteCategoryViewModels is
		// still null here; that is why AddFavoriteCategoryViewModel falls back to position 1.
		AddFavoriteCategoryViewModels();

		// AutoRefresh re-emits an item when its Position changes, so the bound collection re-sorts
		// after every move or removal. DisposeMany disposes category view models as they leave the
		// source.
		_favoriteCategorySource.Connect()
			.AutoRefresh(favoriteCategoryViewModel => favoriteCategoryViewModel.Position)
			.Sort(SortExpressionComparer<FavoriteEditorCategoryViewModel>
				.Ascending(favoriteCategoryViewModel => favoriteCategoryViewModel.Position))
			.Bind(out _favoriteCategoryViewModels)
			.DisposeMany()
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.Do(_ =>
			{
				// Runs on the UI scheduler after every change set, selecting the lowest-position
				// category when nothing is selected, for example after construction.
				if (SelectedFavoriteCategoryViewModel is null)
					SelectedFavoriteCategoryViewModel =
						_favoriteCategoryViewModels.MinBy(f => f.Position)!;
			})
			.Count()
			.ToPropertyEx(this, x => x.CategoryViewModelsCount)
			.DisposeWith(_cleanUp);

		// Invalid while any category has a null or empty name; AutoRefresh on Name re-evaluates
		// the rule on each rename.
		this.ValidationRule(viewModel => viewModel.FavoriteCategoryViewModels,
				_favoriteCategorySource.Connect()
					.AutoRefresh(x => x.Name)
					.ToCollection()
					.Select(vms => vms.All(vm => !string.IsNullOrEmpty(vm.Name))),
				LocalizationResource.FavoriteEditorValidationNameRequired)!
			.DisposeWith(_cleanUp);
		
		// Invalid while any category reports AreAllEntitiesValid as false. No message is attached
		// here.
		this.ValidationRule(viewModel => viewModel.FavoriteCategoryViewModels,
				_favoriteCategorySource.Connect()
					.AutoRefresh(x => x.AreAllEntitiesValid)
					.ToCollection()
					.Select(vms => vms.All(vm => vm.AreAllEntitiesValid)),
				string.Empty)!
			.DisposeWith(_cleanUp);

		// Switch follows only the validation stream of the tab matching the current Mode; an
		// unknown mode yields false. The result is also false while no category is selected.
		IObservable<bool> canAddFavorites = this.WhenAnyValue(x => x.Mode)
			.Select(mode => mode switch
			{
				FavoriteEditorMode.User => UserTabViewModel.ValidationContext.Valid,
				FavoriteEditorMode.Category => GroupTabViewModel.ValidationContext.Valid,
				FavoriteEditorMode.DirectCall => DirectCallTabViewModel.ValidationContext.Valid,
				_ => Observable.Return(false)
			})
			.Switch()
			.CombineLatest(
				this.WhenAnyValue(x => x.SelectedFavoriteCategoryViewModel).Select(x => x is not null),
				(isTabContextValid, isCategorySelected) => isTabContextValid && isCategorySelected)
			.DistinctUntilChanged();

		CommandAddFavoriteCategory = ReactiveCommand.Create<Unit, FavoriteEditorCategoryViewModel>(_ => AddFavoriteCategoryViewModel());
		CommandAddFavorites = ReactiveCommand.CreateFromTask(AddFavoriteViewModels, canAddFavorites);
		// After a blank category is created, closes the popup, clears the entered name, selects
		// the new category and asks the view to scroll to it.
		CommandAddFavoriteCategory.Subscribe(async viewModel =>
		{
			IsPopupAddCategoryOpen = false;
			CategoryNameToBeAdded = string.Empty;
			SelectedFavoriteCategoryViewModel = viewModel;
			await ScrollToBottom.Handle(Unit.Default);
		}).DisposeWith(_cleanUp);
	}

	/// <summary>
	/// Deletes removed categories before creating or updating the rest, then reports metrics from
	/// the service's current state before the base submit runs.
	/// </summary>
	protected override async Task<bool> SubmitAsyncEx()
	{
		await DeleteCategoriesAsync();
		await UpdateCategoriesAsync();
		TrackFavoriteCount();

		return await base.SubmitAsyncEx();
	}

	/// <summary>
	/// When the service returns no categories, a single empty category is created so the editor
	/// always has at least one.
	/// </summary>
	private void AddFavoriteCategoryViewModels()
	{
		List<OneHubFavoriteGroup> favoriteCategories = _oneHubFavoriteService.GetFavoriteCategories().ToList();
		if (favoriteCategories.Count == 0)
		{
			AddFavoriteCategoryViewModel();
			return;
		}

		foreach (OneHubFavoriteGroup category in favoriteCategories)
		{
			AddFavoriteCategoryViewModel(new FavoriteEditorCategoryViewModel(this, category));
		}
	}

	/// <summary>
	/// If <paramref name="favoriteCategoryViewModel"/> is <see langword="null"/> it creates a new empty one.
	/// </summary>
	private FavoriteEditorCategoryViewModel AddFavoriteCategoryViewModel(FavoriteEditorCategoryViewModel? favoriteCategoryViewModel = null)
	{
		// New blank categories go to the end: with 3 categories bound, Count + 1 gives position 4.
		// A null collection gives 1.
		favoriteCategoryViewModel ??= new FavoriteEditorCategoryViewModel(this, FavoriteCategoryViewModels?.Count + 1 ?? 1);

		// Copied into a non-null local so the three subscriptions below capture the same instance.
		FavoriteEditorCategoryViewModel viewModel = favoriteCategoryViewModel;
		favoriteCategoryViewModel.RemoveRequested.Subscribe(_ => OnRemoveRequested(viewModel));
		favoriteCategoryViewModel.PositionChangeRequested.Subscribe(position => OnFavoriteCategoryVmPositionChangeRequested(viewModel, position));
		favoriteCategoryViewModel.MoveFavoriteToAnotherCategoryRequested.Subscribe(OnMoveFavoriteVmToAnotherCategoryVmRequested);
			
		_favoriteCategorySource.Add(viewModel);
		return viewModel;
	}

	/// <summary>
	/// New favorites are appended after the selected category's existing ones: with 3 present and
	/// two users selected, they get positions 4 and 5. They carry an empty id, so
	/// UpdateCategoriesAsync creates them on submit.
	/// </summary>
	private async Task AddFavoriteViewModels()
	{
		int favoriteViewModelPosition = SelectedFavoriteCategoryViewModel.FavoriteViewModels.Count + 1;

		switch (Mode)
		{
			case FavoriteEditorMode.User:
			{
				foreach (OneHubUser user in UserTabViewModel.SelectedUsers)
				{
					SelectedFavoriteCategoryViewModel.AddFavoriteViewModel(
						new FavoriteEditorUserEntityViewModel(SelectedFavoriteCategoryViewModel,
							string.Empty, user.Name, user.InternalPhoneNumber?.ResolvedNumber, favoriteViewModelPosition,
							user.Id));
					favoriteViewModelPosition++;
				}

				await UserTabViewModel.ResetAsync();
				break;
			}
			case FavoriteEditorMode.Category:
			{
				foreach (OneHubGroup selectedGroup in GroupTabViewModel.SelectedGroups)
				{
					SelectedFavoriteCategoryViewModel.AddFavoriteViewModel(
						new FavoriteEditorCategoryEntityViewModel(SelectedFavoriteCategoryViewModel, string.Empty,
							selectedGroup.Name, selectedGroup.InternalPhoneNumber?.ResolvedNumber,
							favoriteViewModelPosition, selectedGroup.Id));
					favoriteViewModelPosition++;
				}

				await GroupTabViewModel.ResetAsync();
				break;
			}
			case FavoriteEditorMode.DirectCall:
			{
				// A direct call without a name is not added, but the tab is reset either way.
				if (!string.IsNullOrEmpty(DirectCallTabViewModel.Name))
				{
					SelectedFavoriteCategoryViewModel.AddFavoriteViewModel(
						new FavoriteEditorEntityViewModel(SelectedFavoriteCategoryViewModel, string.Empty,
							DirectCallTabViewModel.Name, DirectCallTabViewModel.PhoneNumber,
							favoriteViewModelPosition));
				}

				DirectCallTabViewModel.Reset();
				break;
			}
		}
	}

	/// <summary>
	/// Only saved categories are queued for deletion. Dropping the id from the moved set keeps
	/// UpdateCategoriesAsync from moving a deleted category. Categories that are still new simply
	/// disappear.
	/// </summary>
	private void OnRemoveRequested(FavoriteEditorCategoryViewModel favoriteCategoryViewModel)
	{
		string categoryId = favoriteCategoryViewModel.Id;
		if (!IsNewFavoriteCategory(categoryId))
		{
			_removedFavoriteCategories.Add(categoryId);
			_movedFavoriteCategories.Remove(categoryId);
		}

		// Closes the gap left by the removed category: removing position 2 of 1..4 shifts 3 to 2
		// and 4 to 3.
		_favoriteCategorySource.Edit(list =>
		{
			list.Remove(favoriteCategoryViewModel);

			var index = favoriteCategoryViewModel.Position;
			foreach (FavoriteEditorCategoryViewModel favorite in list)
			{
				if (favorite.Position > index)
					favorite.Position--;
			}
		});
	}

	/// <summary>
	/// Shifts the categories between the old and new position by one, then places the moved
	/// category. Moving 2 to 4 in 1..4 turns 3 and 4 into 2 and 3. Moving 4 to 2 turns 2 and 3 into
	/// 3 and 4.
	/// </summary>
	internal void OnFavoriteCategoryVmPositionChangeRequested(
		FavoriteEditorCategoryViewModel favoriteCategoryViewModel, int desiredPosition)
	{
		string categoryId = favoriteCategoryViewModel.Id;
		// The id is recorded before the range checks below, so it is recorded even when the
		// request is then ignored.
		if (!IsNewFavoriteCategory(categoryId))
		{
			_movedFavoriteCategories.Add(categoryId);
		}
		
		int currentPosition = favoriteCategoryViewModel.Position;
		int count = _favoriteCategoryViewModels.Count;
		// Ignores a category without a position (-1), a target beyond the last position, or a move
		// to the same place.
		if (currentPosition == -1 || desiredPosition > count || desiredPosition == currentPosition)
			return;

		// Done in one Edit, so the shifted positions and the new position go out together in a
		// single change set.
		_favoriteCategorySource.Edit(list =>
		{
			if (desiredPosition > currentPosition)
			{
				foreach (FavoriteEditorCategoryViewModel category in list)
				{
					if (category.Position > currentPosition && category.Position <= desiredPosition)
					{
						category.Position--;
					}
				}
			}
			else
			{
				foreach (FavoriteEditorCategoryViewModel category in list)
				{
					if (category.Position < currentPosition && category.Position >= desiredPosition)
					{
						category.Position++;
					}
				}
			}

			favoriteCategoryViewModel.Position = desiredPosition;
		});
	}

	/// <summary>
	/// Adds a copy of the dragged favorite to the target category after ReindexPositionsFrom frees
	/// the requested position; an unknown category id ends the call without changes.
	/// </summary>
	private void OnMoveFavoriteVmToAnotherCategoryVmRequested(MoveFavoriteVmToAnotherCategoryVmRequest request)
	{
		FavoriteEditorCategoryViewModel? favoriteCategoryViewModel = GetFavoriteCategoryVmById(request.CategoryId);
		if (favoriteCategoryViewModel is null)
			return;
		
		favoriteCategoryViewModel.ReindexPositionsFrom(request.Position);

		FavoriteEditorEntityViewModel favoriteViewModel = CreateFavoriteViewModel(request, favoriteCategoryViewModel);

		favoriteCategoryViewModel.AddFavoriteViewModel(favoriteViewModel);

		request.Dispose();
	}

	/// <summary>
	/// Sends all category deletions at once and waits for every one. The ToList snapshot fixes the
	/// ids before any await, and an empty set completes immediately.
	/// </summary>
	private async Task DeleteCategoriesAsync()
	{
		await Task.WhenAll(_removedFavoriteCategories.ToList()
			.Select(categoryId => _oneHubFavoriteService.DeleteFavoriteCategoryAsync(categoryId)));
	}

	/// <summary>
	/// Works from a snapshot in the current sorted order and awaits each service call in turn. New
	/// categories are created in one call together with all their favorites, so the per-favorite
	/// steps below apply only to saved categories.
	/// </summary>
	private async Task UpdateCategoriesAsync()
	{
		List<FavoriteEditorCategoryViewModel> categoryViewModels = FavoriteCategoryViewModels.ToList();
		foreach (FavoriteEditorCategoryViewModel favoriteCategoryViewModel in categoryViewModels)
		{
			string categoryId = favoriteCategoryViewModel.Id;
			if (IsNewFavoriteCategory(categoryId))
			{
				await CreateCategoryAsync(favoriteCategoryViewModel);
				continue;
			}

			if (favoriteCategoryViewModel.IsNameChanged())
			{
				await _oneHubFavoriteService.RenameFavoriteCategoryAsync(categoryId, favoriteCategoryViewModel.Name);
			}

			if (_movedFavoriteCategories.Contains(categoryId) && favoriteCategoryViewModel.IsPositionChanged())
			{
				await _oneHubFavoriteService.MoveFavoriteCategoryAsync(categoryId,
					favoriteCategoryViewModel.Position);
			}

			await DeleteFavoritesAsync(favoriteCategoryViewModel.RemovedFavorites);

			List<FavoriteEditorEntityViewModel> entityViewModels =
				favoriteCategoryViewModel.FavoriteViewModels.ToList();
			foreach (FavoriteEditorEntityViewModel favorite in entityViewModels)
			{
				if (string.IsNullOrEmpty(favorite.Id))
				{
					await CreateFavoriteAsync(favorite, categoryId);
					continue;
				}

				// A saved direct-call favorite whose number changed is deleted and recreated with
				// the same name and position; rename and move are skipped for it.
				if (favorite is not FavoriteEditorUserEntityViewModel and not FavoriteEditorCategoryEntityViewModel
				    && favorite.IsPhoneNumberChanged())
				{
					await _oneHubFavoriteService.DeleteFavoriteAsync(favorite.Id);
					await _oneHubFavoriteService.CreateDirectCallFavoriteAsync(categoryId, favorite.Name,
						favorite.Position, favorite.PhoneNumber);
					continue;
				}

				if (favorite.IsNameChanged())
				{
					await _oneHubFavoriteService.RenameFavoriteAsync(favorite.Id, favorite.Name);
				}
				// As with categories, a favorite is moved only if it was recorded in
				// MovedFavorites and its position actually differs.
				if (favoriteCategoryViewModel.MovedFavorites.Contains(favorite.Id)
				    && favorite.IsPositionChanged())
				{
					await _oneHubFavoriteService.MoveFavoriteAsync(favorite.Id, favorite.Position);
				}
			}
		}
	}

	/// <summary>
	/// Maps each favorite by its runtime type: user and category entities keep their referenced id,
	/// and any other entity becomes a direct call with its phone number.
	/// </summary>
	private async Task CreateCategoryAsync(FavoriteEditorCategoryViewModel favoriteCategoryViewModel)
	{
		await _oneHubFavoriteService.CreateFavoriteCategoryAsync(favoriteCategoryViewModel.Name,
			favoriteCategoryViewModel.Position,
			favoriteCategoryViewModel.FavoriteViewModels.Select(IOneHubNewFavorite (favorite) =>
				{
					return favorite switch
					{
						FavoriteEditorUserEntityViewModel user => new OneHubNewUserFavorite(favorite.Name,
							favorite.Position, user.UserId),
						FavoriteEditorCategoryEntityViewModel category => new OneHubNewCategoryFavorite(
							favorite.Name,
							favorite.Position, category.CategoryId),
						_ => new OneHubNewDirectCallFavorite(favorite.Name, favorite.Position,
							favorite.PhoneNumber)
					};
				})
				.ToList());
	}

	/// <summary>
	/// Deletes one at a time, awaiting each, from a snapshot of the given ids.
	/// </summary>
	private async Task DeleteFavoritesAsync(IEnumerable<string> removedFavoriteIds)
	{
		List<string> favoriteIdsList = removedFavoriteIds.ToList();
		foreach (string favoriteId in favoriteIdsList)
		{
			await _oneHubFavoriteService.DeleteFavoriteAsync(favoriteId);
		}
	}

	/// <summary>
	/// Uses the same type-to-call mapping as CreateCategoryAsync, but for a single favorite in a
	/// saved category.
	/// </summary>
	private async Task CreateFavoriteAsync(FavoriteEditorEntityViewModel entityViewModel, string categoryId)
	{
		switch (entityViewModel)
		{
			case FavoriteEditorUserEntityViewModel user:
				await _oneHubFavoriteService.CreateUserFavoriteAsync(categoryId, entityViewModel.Name,
					entityViewModel.Position, user.UserId);
				break;
			case FavoriteEditorCategoryEntityViewModel category:
				await _oneHubFavoriteService.CreateCategoryFavoriteAsync(categoryId, entityViewModel.Name,
					entityViewModel.Position,
					category.CategoryId);
				break;
			default:
				await _oneHubFavoriteService.CreateDirectCallFavoriteAsync(categoryId, entityViewModel.Name,
					entityViewModel.Position,
					entityViewModel.PhoneNumber);
				break;
		}
	}

	/// <summary>
	/// Searches the bound, sorted collection and returns null when no category has that id.
	/// </summary>
	private FavoriteEditorCategoryViewModel? GetFavoriteCategoryVmById(string categoryId)
	{
		return _favoriteCategoryViewModels.FirstOrDefault(favoriteCategoryVm => favoriteCategoryVm.Id == categoryId);
	}

	/// <summary>
	/// User and group entries get an empty id, so the copy is created on submit. Other entries are
	/// copied through the entity constructor and given the requested position.
	/// </summary>
	private FavoriteEditorEntityViewModel CreateFavoriteViewModel(
		MoveFavoriteVmToAnotherCategoryVmRequest request,
		FavoriteEditorCategoryViewModel favoriteCategoryViewModel)
	{
		return request.FavoriteViewModel switch
		{
			FavoriteEditorUserEntityViewModel user => new FavoriteEditorUserEntityViewModel(favoriteCategoryViewModel,
				string.Empty,
				user.Name, user.PhoneNumber, request.Position, user.UserId),
			FavoriteEditorCategoryEntityViewModel category => new FavoriteEditorCategoryEntityViewModel(
				favoriteCategoryViewModel, string.Empty,
				category.Name, category.PhoneNumber, request.Position, category.CategoryId),
			_ => new FavoriteEditorEntityViewModel(favoriteCategoryViewModel, request.FavoriteViewModel)
			{
				Position = request.Position
			}
		};
	}

	/// <summary>
	/// An empty id, or one that parses as a GUID, marks a category as not yet saved; such ids are
	/// never sent to delete, rename or move.
	/// </summary>
	private bool IsNewFavoriteCategory(string categoryId)
	{
		return string.IsNullOrEmpty(categoryId) || Guid.TryParse(categoryId, out _);
	}
	
	/// <summary>
	/// Reads the category list from the service again after submitting, and reports the number of
	/// categories and the total number of favorites across them.
	/// </summary>
	private void TrackFavoriteCount()
	{
		List<OneHubFavoriteGroup> favoriteCategories = _oneHubFavoriteService.GetFavoriteCategories().ToList();
		int categoryCount = favoriteCategories.Count;
		int favoriteCount = favoriteCategories.Sum(g => g.Favorites.Count);
		Tracking.TrackMetrics("FavoriteCategoriesCount", categoryCount.ToString());
		Tracking.TrackMetrics("FavoritesCount", favoriteCount.ToString());
	}

	#endregion

	#region Disposing

	/// <summary>
	/// Clears the source first, so the removals pass through the still-subscribed pipeline before
	/// _cleanUp disposes it. The _disposed flag makes a second call skip this block, but
	/// base.Dispose is still called each time.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				_favoriteCategorySource.Clear();
				_cleanUp.Dispose();
				_favoriteCategorySource.Dispose();
				UserTabViewModel.Dispose();
				GroupTabViewModel.Dispose();
				DirectCallTabViewModel.Dispose();
				CommandAddFavoriteCategory.Dispose();
				CommandAddFavorites.Dispose();
			}

			_disposed = true;
		}
		base.Dispose(disposing);
	}

	#endregion
}
