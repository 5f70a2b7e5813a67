/*
 * Settings section for changing the password. It holds new and confirmation fields checked by a
 * length rule and a match rule. Each activation clears both fields and sets CanEditPassword from
 * whether the login came from Active Directory. Dispose releases both rules once.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using CYTEREN.Localization;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

public class SettingsUserAccountChangePasswordViewModel : SettingsSectionViewModel
{
    public override SettingsSection SettingsSection => SettingsSection.UserAccountChangePassword;

    private bool _disposed;
    private readonly IDisposable _newPasswordValidation;
    private readonly IDisposable _passwordsEqualValidation;

    [Reactive] public string NewPassword { get; set; }
    [Reactive] public string ConfirmNewPassword { get; set; }
    [Reactive] public bool CanEditPassword { get; private set; }
        
    public SettingsUserAccountChangePasswordViewModel(IUciConnectionService? uciConnectionService = null)
    {
        uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();
        Anchor = new AnchorViewModel(LocalizationResource.SettingsUserAccountChangePassword, ImageManager.GetImageUri("lock.svg", ImageCategory.Common));
        // Plain string equality, so two empty fields count as matching and show no mismatch error.
        var passwordsEqual = this.WhenAnyValue(x => x.NewPassword, x => x.ConfirmNewPassword,
            (password, confirmPassword) => password == confirmPassword);

        // An empty field passes, so only non-empty input is length-checked. For example, "abc" (3
        // characters) fails, while any 8-character value passes. The same 8 also fills the
        // message.
        _newPasswordValidation = this.ValidationRule(vm => vm.NewPassword,
            (password) => string.IsNullOrEmpty(password) || password.Length >= 8,
            (_) => string.Format(LocalizationResource.CommonValidationPasswordLength, 8));

        _passwordsEqualValidation = this.ValidationRule(viewModel => viewModel.ConfirmNewPassword,
            passwordsEqual,
            LocalizationResource.CommonValidationPasswordsMustMatch);

        this.WhenActivated((CompositeDisposable disposable) =>
        {
            NewPassword = string.Empty;
            ConfirmNewPassword = string.Empty;
            // Editing is disabled for Active Directory logins and recomputed on each activation.
            CanEditPassword = !uciConnectionService.IsActiveDirectoryLogin;
        });
    }
        
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _newPasswordValidation?.Dispose();
                _passwordsEqualValidation?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
