/*
 * Enables or disables the new-password and confirm-password boxes together from the view model's
 * CanEditPassword flag, and mirrors the view model into DataContext; every binding lives only
 * while the view is activated.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.UserAccount.Controls;

/// <summary>
///     Interaction logic for SettingsUserAccountChangePasswordView.xaml
/// </summary>
public partial class SettingsUserAccountChangePasswordView
{
    public SettingsUserAccountChangePasswordView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.CanEditPassword,
                    view => view.PasswordBoxNewPassword.IsEnabled)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.CanEditPassword,
                    view => view.PasswordBoxConfirmNewPassword.IsEnabled)
                .DisposeWith(disposable);

            // WhenAnyValue emits the current ViewModel and every later replacement, so DataContext
            // follows it and XAML bindings that resolve through DataContext target the same view
            // model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
