/*
 * Edits one favorites category. Its entity view models live in a source list and are exposed
 * sorted by Position, along with a count and a flag saying whether all of them are valid. A
 * category is built either from an existing group, whose favorites are mapped by content type into
 * entity view models, or as a new category at a given position. Remove, reposition and move
 * requests from each added entity are handled here, and their ids are tracked in RemovedFavorites
 * and MovedFavorites. Category-level remove and move up/down change nothing here; they are only
 * published through subjects for the parent editor to apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Utils;
using CYTEREN.Localization;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor
{
  public sealed class FavoriteEditorCategoryViewModel : DisposableReactiveObject
  {
    private bool _disposed;
    private readonly CompositeDisposable _cleanUp = new();

    private readonly ReadOnlyObservableCollection<FavoriteEditorEntityViewModel> _favoriteViewModels;
    private readonly OneHubFavoriteGroup? _favoriteGroup;

    /// <summary>
    /// Each subject has a replay buffer of one, so a subscriber that attaches after a request still
    /// receives the latest request.
    /// </summary>
    private readonly ReplaySubject<Unit> _removeRequestedSubject = new(1);
    private readonly ReplaySubject<int> _positionChangeRequestedSubject = new(1);
    private readonly ReplaySubject<MoveFavoriteVmToAnotherCategoryVmRequest> _moveFavoriteToAnotherGroupRequestedSubject = new(1);

    private readonly SourceList<FavoriteEditorEntityViewModel> _favoritesSource = new();
    /// <summary>
    /// Ids of favorites taken out of this category. An id is dropped from this set again if an
    /// entity with that id is added back through AddFavoriteViewModel.
    /// </summary>
    internal HashSet<string> RemovedFavorites { get; } = [];
    /// <summary>
    /// Ids of favorites that asked for a new position. An id is removed from this set when that
    /// favorite is removed.
    /// </summary>
    internal HashSet<string> MovedFavorites { get; } = [];

    [Reactive]
    public string? Name { get; set; }

    [Reactive]
    public int Position { get; set; }

    [ObservableAsProperty]
    public int FavoriteViewModelsCount { get; }

    [ObservableAsProperty]
    public bool AreAllEntitiesValid { get; }

    public string? Id { get; }

    public FavoriteEditorCategoryDropHandler FavoriteEditorCategoryDropHandler { get; }

    public ReadOnlyObservableCollection<FavoriteEditorEntityViewModel> FavoriteViewModels => _favoriteViewModels;

    public IObservable<Unit> RemoveRequested => _removeRequestedSubject.AsObservable();

    public IObservable<int> PositionChangeRequested => _positionChangeRequestedSubject.AsObservable();

    public IObservable<MoveFavoriteVmToAnotherCategoryVmRequest> MoveFavoriteToAnotherCategoryRequested => _moveFavoriteToAnotherGroupRequestedSubject.AsObservable();

    public ReactiveCommand<Unit, Unit> CommandRemove { get; }

    public ReactiveCommand<Unit, Unit> CommandMoveUp { get; }

    public ReactiveCommand<Unit, Unit> CommandMoveDown { get; }

    private FavoriteEditorViewModel? FavoriteEditorViewModel { get; set; }

    /// <summary>
    /// Shared setup that runs before either internal constructor body. The pipelines therefore
    /// already exist when the group constructor adds its favorites, so those adds reach the sorted
    /// collection and FavoriteViewModelsCount. The first pipeline re-sorts whenever an entity's
    /// Position changes, disposes entities as they leave the list, and counts them.
    /// </summary>
    private FavoriteEditorCategoryViewModel(FavoriteEditorViewModel favoriteEditorViewModel,
      IScheduler? scheduler = null)
    {
      FavoriteEditorViewModel = favoriteEditorViewModel;

      FavoriteEditorCategoryDropHandler = new FavoriteEditorCategoryDropHandler();

      // Monitor Collection

      _favoritesSource
        .Connect()
        .AutoRefresh(favoriteViewModel => favoriteViewModel.Position)
        .Sort(SortExpressionComparer<FavoriteEditorEntityViewModel>.Ascending(favoriteViewModel => favoriteViewModel.Position))
        .Bind(out _favoriteViewModels)
        .DisposeMany()
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .Count()
        .ToPropertyEx(this, x => x.FavoriteViewModelsCount)
        .DisposeWith(_cleanUp);

      // Re-evaluated whenever any entity's Name or PhoneNumber changes. Every entity needs a
      // non-empty name, and editable numbers must be digits with an optional leading plus: "+4912"
      // passes, "12-3" fails. An empty category yields true, which is also the initial value.
      _favoritesSource
        .Connect()
        .AutoRefresh(vm => vm.Name)
        .AutoRefresh(vm => vm.PhoneNumber)
        .ToCollection()
        .Select(vms => vms.All(vm => !string.IsNullOrEmpty(vm.Name) &&
                                    (!vm.IsPhoneNumberEditable || Regex.IsMatch(vm.PhoneNumber ?? string.Empty, @"^\+?\d+$"))))
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .ToPropertyEx(this, x => x.AreAllEntitiesValid, true)
        .DisposeWith(_cleanUp);

      // Removing is allowed only while the parent editor holds more than one category.
      IObservable<bool> canRemove = this
        .WhenAnyValue(x => x.FavoriteEditorViewModel!.CategoryViewModelsCount)
        .Select(groupsCount => groupsCount > 1);

      // Positions are 1-based here, so the category at position 1 cannot move up.
      IObservable<bool> canMoveUp = this
        .WhenAnyValue(x => x.Position)
        .Select(position => position > 1);

      // With 3 categories, positions 1 and 2 can move down, but position 3 cannot.
      IObservable<bool> canMoveDown = this
        .WhenAnyValue(
          x => x.FavoriteEditorViewModel!.CategoryViewModelsCount,
          x => x.Position,
          (favoriteViewModelsCount, position) => favoriteViewModelsCount > position);

      // The commands only publish requests; the actual removal or reordering is left to
      // subscribers.
      CommandRemove = ReactiveCommand.Create<Unit>(_ => _removeRequestedSubject.OnNext(Unit.Default), canRemove);
      CommandMoveUp = ReactiveCommand.Create<Unit>(_ => _positionChangeRequestedSubject.OnNext(Position - 1), canMoveUp);
      CommandMoveDown = ReactiveCommand.Create<Unit>(_ => _positionChangeRequestedSubject.OnNext(Position + 1), canMoveDown);
    }

    /// <summary>
    /// Keeps the source group so IsNameChanged and IsPositionChanged can compare against the loaded
    /// values.
    /// </summary>
    internal FavoriteEditorCategoryViewModel(
      FavoriteEditorViewModel favoriteEditorViewModel,
      OneHubFavoriteGroup favoriteGroup,
      IScheduler? scheduler = null)
      : this(favoriteEditorViewModel, scheduler)
    {
      _favoriteGroup = favoriteGroup;

      Id = favoriteGroup.Id;
      Name = favoriteGroup.Name;
      Position = favoriteGroup.Position;

      foreach (OneHubFavorite favorite in favoriteGroup.Favorites)
      {
        // User and group favorites carry the linked user or group id and its resolved internal
        // number. Direct-call favorites use the base type with their raw number. Any other content
        // yields null and is skipped.
        FavoriteEditorEntityViewModel? favoriteViewModel = favorite.Content switch
        {
          OneHubUserFavoriteContent userFavoriteContent => new FavoriteEditorUserEntityViewModel(
            this,
            favorite.Id,
            favorite.Name,
            userFavoriteContent.User.InternalPhoneNumber?.ResolvedNumber,
            favorite.Position,
            userFavoriteContent.User.Id),

          OneHubGroupFavoriteContent groupFavoriteContent => new FavoriteEditorCategoryEntityViewModel(
            this,
            favorite.Id,
            favorite.Name,
            groupFavoriteContent.Group.InternalPhoneNumber?.ResolvedNumber,
            favorite.Position,
            groupFavoriteContent.Group.Id),

          OneHubDirectCallFavoriteContent directCallFavorite => new FavoriteEditorEntityViewModel(
            this,
            favorite.Id,
            favorite.Name,
            directCallFavorite.PhoneNumber,
            favorite.Position),

          _ => null
        };

        if (favoriteViewModel is not null)
        {
          AddFavoriteViewModel(favoriteViewModel);
        }
      }
    }

    /// <summary>
    /// A new category gets a fresh GUID and has no source group. IsPositionChanged therefore always
    /// returns true for it, and IsNameChanged does whenever Name is not null.
    /// </summary>
    internal FavoriteEditorCategoryViewModel(
      FavoriteEditorViewModel favoriteEditorViewModel,
      int position,
      IScheduler? scheduler = null)
      : this(favoriteEditorViewModel, scheduler)
    {
      Id = Guid.NewGuid().ToString();
      // Falls back to the localized default name when the parent's pending name is null or empty.
      Name = string.IsNullOrEmpty(favoriteEditorViewModel.CategoryNameToBeAdded)
        ? LocalizationResource.FavoriteEditorGroupNewCategory
        : favoriteEditorViewModel.CategoryNameToBeAdded;
      Position = position;
    }

    /// <summary>
    /// Clears any earlier removal record for this id, for example when a favorite comes back into
    /// the category. It then subscribes to the entity's three request streams before the add
    /// reaches the sorted view.
    /// </summary>
    internal void AddFavoriteViewModel(FavoriteEditorEntityViewModel favoriteViewModel)
    {
      if (RemovedFavorites.Contains(favoriteViewModel.Id!))
      {
        RemovedFavorites.Remove(favoriteViewModel.Id!);
      }

      favoriteViewModel.RemoveRequested.Subscribe(_ => OnRemoveRequested(favoriteViewModel));
      favoriteViewModel.PositionChangeRequested.Subscribe(position => OnFavoriteVmPositionChangeRequested(favoriteViewModel, position));
      favoriteViewModel.MoveToAnotherGroupRequested.Subscribe(OnFavoriteVmMoveToAnotherGroupVmRequested);

      _favoritesSource.Add(favoriteViewModel);
    }

    /// <summary>
    /// Opens a gap by shifting every entity at or after the given position. For example, positions
    /// 1,2,3 reindexed from 2 become 1,3,4. The sorted view follows through AutoRefresh on
    /// Position.
    /// </summary>
    internal void ReindexPositionsFrom(int position)
    {
      _favoritesSource.Edit(list =>
      {
        foreach (FavoriteEditorEntityViewModel favoriteVm in list.Where(favoriteVm => favoriteVm.Position >= position))
        {
          favoriteVm.Position++;
        }
      });
    }

    /// <summary>
    /// A null source group never equals Name unless Name is also null.
    /// </summary>
    internal bool IsNameChanged() => _favoriteGroup?.Name != this.Name;

    internal bool IsPositionChanged() => _favoriteGroup?.Position != this.Position;

    /// <summary>
    /// The id is recorded as moved before validation, so an ignored request still marks it. The
    /// request is ignored if the entity has position -1, the target is beyond the entity count, or
    /// the target equals the current position.
    /// </summary>
    internal void OnFavoriteVmPositionChangeRequested(FavoriteEditorEntityViewModel viewModel, int desiredPosition)
    {
      if (!string.IsNullOrEmpty(viewModel.Id))
      {
        MovedFavorites.Add(viewModel.Id!);
      }

      int currentPosition = viewModel.Position;
      int maxPosition = _favoriteViewModels.Count;

      if (currentPosition == -1 ||
        desiredPosition > maxPosition ||
        desiredPosition == currentPosition)
      {
        return;
      }

      _favoritesSource.Edit(list =>
      {
        // Moving down: entities between the old and new slot shift up by one. For example, with
        // positions 1-4, moving 1 to 3 turns 2,3 into 1,2.
        if (desiredPosition > currentPosition)
        {
          foreach (FavoriteEditorEntityViewModel favVm in list.Where(favVm =>
            favVm.Position > currentPosition &&
            favVm.Position <= desiredPosition))
          {
            favVm.Position--;
          }
        }
        else
        {
          // Moving up: entities between the new and old slot shift down by one. For example,
          // moving 4 to 2 turns 2,3 into 3,4.
          foreach (FavoriteEditorEntityViewModel favVm in list.Where(favVm =>
            favVm.Position < currentPosition &&
            favVm.Position >= desiredPosition))
          {
            favVm.Position++;
          }
        }

        // Assigned last because the shift ranges include the target slot. Setting it first would
        // make the mover shift along with its neighbours.
        viewModel.Position = desiredPosition;
      });
    }

    /// <summary>
    /// The favorite leaves this category first, then the request is published so a subscriber can
    /// place it in the target category.
    /// </summary>
    internal void OnFavoriteVmMoveToAnotherGroupVmRequested(MoveFavoriteVmToAnotherCategoryVmRequest request)
    {
      RemoveFavorite(request.FavoriteViewModel);

      _moveFavoriteToAnotherGroupRequestedSubject.OnNext(request);
    }

    private void OnRemoveRequested(FavoriteEditorEntityViewModel viewModel)
    {
      RemoveFavorite(viewModel);
    }

    /// <summary>
    /// Favorites without an id are removed without any record. A removed id stops counting as
    /// moved.
    /// </summary>
    private void RemoveFavorite(FavoriteEditorEntityViewModel favoriteViewModel)
    {
      string? id = favoriteViewModel.Id;

      if (!string.IsNullOrEmpty(id))
      {
        //Keep record of the removed element.
        RemovedFavorites.Add(id!);
        MovedFavorites.Remove(id!);
      }

      _favoritesSource.Remove(favoriteViewModel);
    }

    /// <summary>
    /// The source is cleared before the pipelines are torn down, so DisposeMany still disposes
    /// every entity. The parent reference is dropped so this object no longer holds the editor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _favoritesSource.Clear();
          _cleanUp.Dispose();
          _removeRequestedSubject.Dispose();
          _positionChangeRequestedSubject.Dispose();
          _moveFavoriteToAnotherGroupRequestedSubject.Dispose();
          CommandRemove.Dispose();
          CommandMoveUp.Dispose();
          CommandMoveDown.Dispose();
          FavoriteEditorViewModel = null;
        }

        _disposed = true;
      }

      base.Dispose(disposing);
    }
  }
}
