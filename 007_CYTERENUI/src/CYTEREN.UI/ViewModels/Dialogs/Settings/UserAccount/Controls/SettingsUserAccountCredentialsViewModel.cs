/*
 * Backs the credentials section of the user account settings. It mirrors the stored network host
 * and autostart flag, offers a change-password command gated by the authentication service, and
 * writes the autostart flag back on save. Values are loaded from SettingsManager at construction
 * and again when the activation scope is disposed, so unsaved edits are reset to the stored
 * settings when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using CYTEREN.Localization;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

public class SettingsUserAccountCredentialsViewModel : SettingsSectionViewModel
{
    private readonly IAuthenticationService _authenticationService;

    private readonly IDialogService _dialogService;

    public override SettingsSection SettingsSection => SettingsSection.UserAccountCredentials;

    public string NetworkHost { get; set; } = null!;

    public bool StartAutomatically { get; set; }

    [Reactive]
    public bool CanChangePassword { get; set; }

    public ReactiveCommand<Unit, Unit> CommandChangePassword { get; }

    public SettingsUserAccountCredentialsViewModel(
        IAuthenticationService? authenticationService = null,
        IDialogService? dialogService = null)
    {
        // Services fall back to the Splat locator when not passed in. The null-forgiving operator
        // only silences warnings, so a missing registration leaves the field null.
        _authenticationService = authenticationService ??
                                 Locator.Current.GetService<IAuthenticationService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.CommonCredentials,
            ImageManager.GetImageUri("credentials.svg", ImageCategory.Settings));

        SetPropertyValues();

        this.WhenActivated(disposable =>
        {
            // Disposable.Create runs SetPropertyValues when the activation scope is disposed,
            // which reloads StartAutomatically and the other values from the stored settings.
            Disposable.Create(SetPropertyValues)
                .DisposeWith(disposable);
        });

        // The command can run only while CanChangePassword is true. Because that property is
        // [Reactive], this gate follows each refresh made by SetPropertyValues.
        CommandChangePassword = ReactiveCommand.Create(ChangePassword,
            this.WhenAnyValue(x => x.CanChangePassword));
    }

    private void ChangePassword()
    {
        // The password change runs as a task turned into an observable and is observed on the UI
        // thread before the settings window is touched. The empty error handler drops any failure.
        _authenticationService.ChangePasswordAsync()
            .ToObservable()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(unit =>
        {
            // Without a cached settings view, nothing is activated after the change.
            if (!_dialogService.TryGetCachedView(nameof(SettingsViewModel), out var settingsWindow))
            {
                return;
            }

            _ = settingsWindow.TryActivateWindow();
        }, _ => { });
    }

    public override bool IsChanged()
    {
        // Only the autostart flag is compared, so edits to NetworkHost never mark this section as
        // changed.
        return StartAutomatically != SettingsManager.Settings.StartAutomatically;
    }

    public override async Task<bool> SaveAsync()
    {
        // The flag is copied into the shared settings before the base save runs.
        SettingsManager.Settings.StartAutomatically = StartAutomatically;

        return await base.SaveAsync();
    }

    protected override async Task DoAfterSave()
    {
        // The result of ConfigureAutostart is discarded, and the base after-save step runs either
        // way.
        _ = RegistryUtils.ConfigureAutostart(StartAutomatically);

        await base.DoAfterSave();
    }

    private void SetPropertyValues()
    {
        NetworkHost = SettingsManager.Settings.NetworkHost;
        StartAutomatically = SettingsManager.Settings.StartAutomatically;
        // If the authentication service is null, password changes stay disabled.
        CanChangePassword = _authenticationService?.CanChangePassword ?? false;
    }
}
