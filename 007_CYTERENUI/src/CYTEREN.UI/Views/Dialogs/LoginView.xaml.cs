/*
 * Wires the login dialog's controls to its view model while the control is active. The login and
 * cancel buttons run the submit and cancel commands, and the advanced panel shows or collapses
 * with ShowAdvanced. While IsLoggingIn is true, the login button shows its loading state and the
 * host, softphone and web port inputs are disabled. Validation messages go to a text block, and
 * every binding is disposed when the view deactivates.
 */
using NLog;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Login;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs;

public partial class LoginView : ReactiveUserControl<LoginViewModel>
{
    public LoginView()
    {
        InitializeComponent();
        // Bindings are created on each activation and torn down with the disposable, so showing
        // the dialog again rebuilds them instead of adding duplicates.
        this.WhenActivated(disposable =>
        {
            // Bindings
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonLogin).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelAsyncCommand, view => view.ButtonCancel).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.ShowAdvanced, view => view.StackPanelAdvanced.Visibility, showAdvanced => showAdvanced ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLoggingIn, view => view.ButtonLogin.IsLoading).DisposeWith(disposable);
            // These three inputs take the inverse of IsLoggingIn, so editing is blocked only while
            // a login is in progress.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLoggingIn,  view => view.TextBoxNetworkHost.IsEnabled, isLoggingIn => !isLoggingIn).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLoggingIn,  view => view.CheckBoxUseSoftphone.IsEnabled, isLoggingIn => !isLoggingIn).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLoggingIn, view => view.TextBoxWebPort.IsEnabled, isLoggingIn => !isLoggingIn).DisposeWith(disposable);
            // These are two-way bindings, so toggling the checkboxes writes back into the view
            // model.
            this.Bind(ViewModel, viewModel => viewModel.ShowAdvanced, view => view.CheckBoxLoginShowAdvancedOptions.IsChecked).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.UseSoftPhone, view => view.CheckBoxUseSoftphone.IsChecked).DisposeWith(disposable);
            this.BindValidation(ViewModel, view => view.TextBlockValidation.Text).DisposeWith(disposable);

            // ViewModel
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposable);
        });
    }
}
