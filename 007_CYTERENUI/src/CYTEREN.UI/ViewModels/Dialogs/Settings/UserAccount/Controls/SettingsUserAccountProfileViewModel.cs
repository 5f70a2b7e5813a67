/*
 * Backs the profile section of the user account settings. It shows the signed-in user's name,
 * email and avatar, lets the user choose a new avatar file or mark the avatar for deletion, and
 * sends that change to the me-service after saving. On activation it loads the user, subscribes an
 * avatar pipeline keyed on AvatarPath and reads the settings permission. On deactivation it clears
 * these values. IsChanged reports a change only for a pending deletion or a selected path, so name
 * or email edits alone never count as a change.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

public class SettingsUserAccountProfileViewModel : SettingsSectionViewModel
{
    private readonly IOneHubMeService _oneHubMeService;
    private readonly IOneHubUserService _oneHubUserService;
    private readonly IDialogService _dialogService;
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    private bool _disposed;
    /// <summary>
    /// Holds the user read from the me-service, set on activation and cleared on deactivation. Its
    /// Id gates both the avatar download and saving.
    /// </summary>
    private OneHubUser? _ownUser;

    public override SettingsSection SettingsSection => SettingsSection.UserAccountProfile;

    /// <summary>
    /// Marks a pending deletion. In GetAvatarAsync and DoAfterSave it wins over any AvatarPath.
    /// </summary>
    public bool ShouldDeleteAvatar { get; private set; }

    [Reactive]
    public ImageSource? Avatar { get; set; }

    [Reactive]
    public string? FirstName { get; set; }

    [Reactive]
    public string? LastName { get; set; }

    [Reactive]
    public string? Email { get; set; }

    [Reactive]
    public string? AvatarPath { get; private set; }

    [Reactive]
    public bool HasSettingsPermission { get; private set; }

    public ReactiveCommand<Unit, Unit> EditAvatarCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteAvatarCommand { get; }

    public SettingsUserAccountProfileViewModel(IOneHubMeService? oneHubMeService = null,
        IOneHubUserService? oneHubUserService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
    {
        _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>()!;
        _oneHubUserService = oneHubUserService ?? Locator.Current.GetService<IOneHubUserService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.SettingsUserAccountProfile,
            ImageManager.GetImageUri("account.svg", ImageCategory.Common));

        // Each activation reloads the user and builds a new avatar subscription that is tied to
        // this activation scope.
        this.WhenActivated(disposable =>
        {
            SetPropertyValues(disposable, scheduler);

            // Deactivation resets the cached user, the text fields, the path and the deletion
            // flag, so the next activation starts from service data. Avatar itself is not reset
            // here.
            Disposable.Create(() =>
            {
                _ownUser = null;

                FirstName = null;
                LastName = null;
                Email = null;
                AvatarPath = null;

                ShouldDeleteAvatar = false;
            })
            .DisposeWith(disposable);
        });

        EditAvatarCommand = ReactiveCommand.Create(EditAvatar);
        DeleteAvatarCommand = ReactiveCommand.Create(DeleteAvatar);
    }

    public override bool IsChanged()
    {
        if (ShouldDeleteAvatar)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(AvatarPath))
        {
            return true;
        }

        return false;
    }

    protected override async Task DoAfterSave()
    {
        // With no user Id, saving stops with an exception that carries the localized no-network
        // message, before any avatar change is sent and before base.DoAfterSave runs.
        if (string.IsNullOrEmpty(_ownUser?.Id))
        {
            throw new NullReferenceException(LocalizationResource.ErrorNoNetworkConnection);
        }

        // Deletion takes priority over upload. A failed file read or upload is logged and the base
        // step still runs, while a failed delete propagates to the caller.
        if (ShouldDeleteAvatar)
        {
            await _oneHubMeService.DeleteAvatarAsync();
        }
        else if (!string.IsNullOrEmpty(AvatarPath))
        {
            try
            {
                var image = await File.ReadAllBytesAsync(AvatarPath);
                await _oneHubMeService.UpdateAvatarAsync(image);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        await base.DoAfterSave();
    }

    private async Task<ImageSource?> GetAvatarAsync(string? avatarPath)
    {
        // There are three cases. With no path and no deletion, the server avatar for the own user
        // is loaded, and the default image is used when there is no Id, no convertible image or an
        // error. With a path and no deletion, the local file is loaded. With a pending deletion,
        // or after a failed file load, the default image is returned.
        if (string.IsNullOrEmpty(avatarPath) && !ShouldDeleteAvatar)
        {
            var ownId = _ownUser?.Id;
            if (string.IsNullOrEmpty(ownId))
            {
                return ImageManager.GetAvatarImageSource();
            }

            try
            {
                var image = await _oneHubUserService.GetAvatarAsync(ownId);
                return image.ToImageSource() ?? ImageManager.GetAvatarImageSource();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return ImageManager.GetAvatarImageSource();
            }
        }

        if (!string.IsNullOrEmpty(avatarPath) && !ShouldDeleteAvatar)
        {
            try
            {
                // An absolute path such as C:\Pics\me.png becomes a file URI. A relative path
                // makes the Uri constructor throw, which ends in the default image.
                return new BitmapImage(new Uri(avatarPath));
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        return ImageManager.GetAvatarImageSource();
    }

    private void EditAvatar()
    {
        // Choosing a file cancels any pending deletion.
        ShouldDeleteAvatar = false;

        try
        {
            var filter = $"JPEG(*.jpeg;*.jpg)|*.jpeg;*.jpg|PNG(*.png)|*.png|GIF(*.gif)|*.gif";
            var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            var selected = _dialogService.GetFilePathDialog(myPictures, filter, 3 * 1024 * 1024);

            // Setting AvatarPath triggers the WhenAnyValue pipeline, which loads the preview from
            // the chosen file.
            AvatarPath = selected;
        }
        catch (Exception)
        {
            // Any exception from the dialog sets the path to empty, which IsChanged and
            // GetAvatarAsync treat as no selection.
            AvatarPath = string.Empty;
        }
    }

    private void DeleteAvatar()
    {
        // The default image is shown at once. The pipeline also sees the cleared path and, with
        // the flag set, yields the default image again.
        ShouldDeleteAvatar = true;

        AvatarPath = null;
        Avatar = ImageManager.GetAvatarImageSource();
    }

    // The bulk of the clean-up code is implemented in Dispose(bool disposing)
    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once VirtualMemberNeverOverridden.Global
    protected override void Dispose(bool disposing)
    {
        // _disposed makes sure the commands are released only once across repeated Dispose calls.
        // The base implementation is called every time.
        if (!_disposed)
        {
            if (disposing)
            {
                EditAvatarCommand?.Dispose();
                DeleteAvatarCommand?.Dispose();
            }

            _disposed = true;
        }

        // Call base class implementation
        base.Dispose(disposing);
    }

#region SetPropertyValues

    /// <summary>
    /// The method contains no await, so it runs to completion synchronously during activation.
    /// </summary>
    private async void SetPropertyValues(CompositeDisposable disposable, IScheduler? scheduler)
    {
        try
        {
            // A failure while reading the user is logged and leaves the fields unchanged. The
            // avatar pipeline below is still set up.
            _ownUser = _oneHubMeService.User;

            FirstName = _ownUser?.FirstName;
            LastName = _ownUser?.LastName;
            Email = _ownUser?.EmailAddress;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        // WhenAnyValue emits the current AvatarPath at once, so the avatar loads once per
        // activation and again on each path change. Results are applied on the given scheduler, or
        // on the UI thread by default.
        _ = this.WhenAnyValue(x => x.AvatarPath)
            .SelectMany(async avatarPath => await GetAvatarAsync(avatarPath))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(avatar => { Avatar = avatar; })
            .DisposeWith(disposable);

        // The permission check runs on every activation and sits outside the try block.
        var hasSettingsPermission = _oneHubMeService.IsPermissionGranted("settings");
        HasSettingsPermission = hasSettingsPermission;
    }

#endregion
}
