/*
 * Shows one favorite inside its group. Group name, group position, favorite name and favorite
 * position are read-only properties fed by the domain objects' change streams, and updates are
 * delivered on the given scheduler or on the main thread. There are three constructors, built on a
 * user, a group or a direct phone number. Each passes that identity to the base class and builds
 * its own context menu. All subscriptions are collected in one CompositeDisposable, which Dispose
 * releases once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.UI.ViewModels.Controls;


namespace CYTEREN.UI.ViewModels.Widgets.Favorites;

#pragma warning disable MA0048
[SuppressMessage("ReSharper", "MemberCanBeInternal")]
public class FavoriteViewModel : EntityStatusFieldViewModel
{
  /// <summary>
  /// Guards against disposing the subscriptions more than once when Dispose is called again.
  /// </summary>
  private bool _disposed;

  /// <summary>
  /// ReactiveUI.Fody fills this from ToPropertyEx in the constructor; it holds the default value
  /// until the stream emits.
  /// </summary>
  [ObservableAsProperty] public string GroupName { get; }

  [ObservableAsProperty] public string FavoriteName { get; }

  [ObservableAsProperty] public int GroupPosition { get; }

  [ObservableAsProperty] public int Position { get; }


  /// <summary>
  /// Initializes a new instance of the <see cref="FavoriteViewModel"/> class.
  /// </summary>
  public FavoriteViewModel(
    OneHubFavoriteGroup favoriteGroup,
    OneHubFavorite favorite,
    Domain.Services.Common.UserDetails userDetails,
    IScheduler? scheduler = default) : base(userDetails)
  {
    // The group id is copied once and not tracked afterwards, unlike the name and position.
    GroupId = favoriteGroup.Id;

    // If the group's stream fails with ObjectDisposedException, Catch swaps in an empty stream.
    // The property then keeps its last value instead of the error reaching the view model.
    // ObserveOn moves updates onto the injected scheduler, or onto the main thread when none is
    // given.
    _cleanUp.Add(favoriteGroup.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupName));
    _cleanUp.Add(favoriteGroup.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupPosition));

    _cleanUp.Add(favorite.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.FavoriteName));
    _cleanUp.Add(favorite.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.Position));

    // The menu is built again on each call, so the place-call sub-entries are awaited fresh every
    // time the menu opens. It has four entries: grab call, place call, chat and email.
    ContextMenuEntries = async () =>
    {
      var entries = new List<Models.ContextMenuEntry>(4);
      entries.Add(new(Localization.LocalizationResource.CommonGrabCall, null, EntityStatusViewModel.GrabCallCommand));
      entries.Add(new(Localization.LocalizationResource.CommonPlaceCall, Various.ImageManager.GetImageUri("telephone.svg", Various.ImageCategory.Common), EntityStatusViewModel.PlaceCallWithPhoneCommand, null, await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()));
      entries.Add(new(Localization.LocalizationResource.CommonSendChatMessage, Various.ImageManager.GetImageUri("chat.svg", Various.ImageCategory.Chat), EntityStatusViewModel.ShowRelatedChatCommand));
      entries.Add(new(Localization.LocalizationResource.CommonSendEmail, Various.ImageManager.GetImageUri("mail.svg", Various.ImageCategory.Common), EntityStatusViewModel.SendEmailCommand, null, EntityStatusViewModel.CreateSendEmailContextMenuEntries()));

      return entries;
    };
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="FavoriteViewModel"/> class.
  /// </summary>
  public FavoriteViewModel(
      OneHubFavoriteGroup favoriteGroup,
      OneHubFavorite favorite,
      Domain.Services.Common.GroupDetails groupDetails,
      IScheduler? scheduler = default) : base(groupDetails)
  {
    // Same wiring as the user-based constructor; only the base identity comes from the group
    // details.
    GroupId = favoriteGroup.Id;

    _cleanUp.Add(favoriteGroup.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupName));
    _cleanUp.Add(favoriteGroup.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupPosition));

    _cleanUp.Add(favorite.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.FavoriteName));
    _cleanUp.Add(favorite.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.Position));

    ContextMenuEntries = async () =>
    {
      var entries = new List<Models.ContextMenuEntry>(4);
      entries.Add(new(Localization.LocalizationResource.CommonGrabCall, null, EntityStatusViewModel.GrabCallCommand));
      entries.Add(new(Localization.LocalizationResource.CommonPlaceCall, Various.ImageManager.GetImageUri("telephone.svg", Various.ImageCategory.Common), EntityStatusViewModel.PlaceCallWithPhoneCommand, null, await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()));
      entries.Add(new(Localization.LocalizationResource.CommonSendChatMessage, Various.ImageManager.GetImageUri("chat.svg", Various.ImageCategory.Chat), EntityStatusViewModel.ShowRelatedChatCommand));
      entries.Add(new(Localization.LocalizationResource.CommonSendEmail, Various.ImageManager.GetImageUri("mail.svg", Various.ImageCategory.Common), EntityStatusViewModel.SendEmailCommand, null, EntityStatusViewModel.CreateSendEmailContextMenuEntries()));

      return entries;
    };
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="FavoriteViewModel"/> class.
  /// </summary>
  public FavoriteViewModel(
    OneHubFavoriteGroup favoriteGroup,
    OneHubFavorite favorite,
    string directCallPhoneNumber,
    IScheduler? scheduler = default) : base(favorite.Name, directCallPhoneNumber)
  {
    // The base gets the favorite's name as it is right now together with the direct number, so
    // later renames reach FavoriteName but not the base.
    GroupId = favoriteGroup.Id;

    _cleanUp.Add(favoriteGroup.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupName));
    _cleanUp.Add(favoriteGroup.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.GroupPosition));

    _cleanUp.Add(favorite.NameChanged.Catch<string, ObjectDisposedException>(_ => Observable.Empty<string>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.FavoriteName));
    _cleanUp.Add(favorite.PositionChanged.Catch<int, ObjectDisposedException>(_ => Observable.Empty<int>()).ObserveOn(scheduler ?? RxApp.MainThreadScheduler).ToPropertyEx(this, x => x.Position));

    // A direct number offers only calling, so the menu has a single place-call entry with its
    // sub-entries.
    ContextMenuEntries = async () =>
    {
      var entries = new List<Models.ContextMenuEntry>(1);
      entries.Add(new(Localization.LocalizationResource.CommonPlaceCall, Various.ImageManager.GetImageUri("telephone.svg", Various.ImageCategory.Common), EntityStatusViewModel.PlaceCallWithPhoneCommand, null, await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()));

      return entries;
    };
  }

  /// <summary>
  /// Releases resources held by this instance.
  /// </summary>
  /// <param name="disposing">Set to <c>true</c> to release manage resources, <c>false</c> to release unmanaged resources.</param>
  protected override void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        // Disposing the subscriptions stops all four properties from updating.
        _cleanUp.Dispose();
      }

      _disposed = true;
    }

    // The base is called on every invocation, even after this level has already been disposed.
    base.Dispose(disposing);
  }

  /// <summary>
  /// Set by every constructor from the group's id and never changed afterwards.
  /// </summary>
  public string GroupId { get; }

  /// <summary>
  /// Field initializers run before any constructor body, so the collection exists before the
  /// constructors add subscriptions to it.
  /// </summary>
  private readonly CompositeDisposable _cleanUp = new();
}
#pragma warning restore MA0048
