/*
 * Redirection settings category that shows voicemail, redirections and FMC phone sections. It
 * publishes IsValid only from the redirections and FMC phone sections; the voicemail section has
 * no effect on it.
 */
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;
using CYTEREN.UI.Various;
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection;

public class SettingsRedirectionViewModel : SettingsCategoryViewModel
{
    private bool _disposed;
    public override SettingsCategory Category => SettingsCategory.Redirection;
    public override string Title => LocalizationResource.CommonRedirectionPlural;
    public override string Description => LocalizationResource.SettingsRedirectionDescription;
    public override Uri ImageUri => ImageManager.GetImageUri("redirect.svg", ImageCategory.Common);

    private readonly CompositeDisposable _cleanUp = new();

    public SettingsRedirectionViewModel(SettingsViewModel settingsViewModel): base(settingsViewModel)
    {
        var settingsRedirectionsViewModel = new SettingsRedirectionsViewModel();
        var settingsFmcPhonesViewModel = new SettingsFmcPhonesViewModel();

        SettingSections =
        [
            new SettingsVoicemailViewModel(),
            settingsRedirectionsViewModel,
            settingsFmcPhonesViewModel
        ];

        // Each subscription pairs the new value of one section with the current value of the
        // other, so IsValid updates when either changes. For example, redirections true and FMC
        // false gives false.
        settingsRedirectionsViewModel.WhenAnyValue(x => x.IsValid)
            .Subscribe(valid => IsValid.OnNext(valid && settingsFmcPhonesViewModel.IsValid))
            .DisposeWith(_cleanUp);

        settingsFmcPhonesViewModel.WhenAnyValue(x => x.IsValid)
            .Subscribe(valid => IsValid.OnNext(valid && settingsRedirectionsViewModel.IsValid))
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// Releases both validity subscriptions once, then defers to the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
