/*
 * Soft phone settings section. Each time it activates, it copies the current values from
 * SettingsManager.Settings. IsChanged compares three of them against the stored settings.
 * SaveAsync first pushes UseSoftPhone to the phone service, and only if that succeeds writes all
 * three values to the settings and the service, then runs the base save.
 */
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using ReactiveUI;
using Splat;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonySoftPhoneViewModel : SettingsSectionViewModel
{
    private readonly IPhoneService _phoneService;

    public override SettingsSection SettingsSection => SettingsSection.TelephonySoftPhone;

    [Reactive]
    public bool UseSoftPhone { get; set; }

    public bool ToggleUseSoftPhoneAllowed { get; set; }

    public bool SelectSoftPhoneOnLogin { get; set; }
    public bool SelectSoftPhoneOnAcceptingCall { get; set; }

    public SettingsTelephonySoftPhoneViewModel(IPhoneService phoneService = null)
    {
        Anchor = new AnchorViewModel(LocalizationResource.CommonSoftphone, ImageManager.GetImageUri(@"primary_phone.svg", ImageCategory.Settings));
        // Falls back to the service registered in Splat's locator when none is passed in.
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();

        // Values reload on every activation, so edits that were not saved are replaced by the
        // stored settings.
        this.WhenActivated((CompositeDisposable disposable) =>
        {
            UseSoftPhone = SettingsManager.Settings.UseSoftPhone;
            // Toggling is allowed exactly when the stored setting is not marked read-only.
            ToggleUseSoftPhoneAllowed = !SettingsManager.Settings.ReadonlyUseSoftPhone;
            SelectSoftPhoneOnLogin = SettingsManager.Settings.SelectSoftPhoneOnLogin;
            SelectSoftPhoneOnAcceptingCall = SettingsManager.Settings.SelectSoftPhoneOnAcceptingCall;
        });
    }

    /// <summary>
    /// Returns true on the first of the three values that differs from the stored settings.
    /// Otherwise it defers to the base check.
    /// </summary>
    public override bool IsChanged()
    {
        if (UseSoftPhone != SettingsManager.Settings.UseSoftPhone)
        {
            return true;
        }

        if (SelectSoftPhoneOnLogin != SettingsManager.Settings.SelectSoftPhoneOnLogin)
        {
            return true;
        }

        if (SelectSoftPhoneOnAcceptingCall != SettingsManager.Settings.SelectSoftPhoneOnAcceptingCall)
        {
            return true;
        }

        return base.IsChanged();
    }

    public override async Task<bool> SaveAsync()
    {
        // If the service call fails, nothing below runs and no setting is written. The error is
        // rethrown with the license-required message, and the original exception is kept as the
        // inner exception.
        try
        {
            await _phoneService.SetUseSoftPhoneAsync(UseSoftPhone);
        }
        catch (Exception ex)
        {
            throw new Exception(LocalizationResource.LoginValidationSoftPhoneLicenseRequired, ex);
        }

        SettingsManager.Settings.UseSoftPhone = UseSoftPhone;
        SettingsManager.Settings.SelectSoftPhoneOnLogin = SelectSoftPhoneOnLogin;
        SettingsManager.Settings.SelectSoftPhoneOnAcceptingCall = SelectSoftPhoneOnAcceptingCall;
        _phoneService.SelectSoftPhoneOnLogin = SelectSoftPhoneOnLogin;
        _phoneService.SelectSoftPhoneOnAcceptingCall = SelectSoftPhoneOnAcceptingCall;

        // The base save runs only after the local settings and service flags are written.
        return await base.SaveAsync();
    }
}
