/*
 * Code-behind for the profile panel of the account settings. It shows the avatar, first name, last
 * name and email from the view model, and wires the edit-avatar and delete-avatar buttons to its
 * commands. All bindings are made inside WhenActivated, so they live only while the control is
 * active and are disposed together afterwards.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.UserAccount.Controls;

/// <summary>
/// Interaction logic for SettingsUserAccountProfileView.xaml
/// </summary>
public partial class SettingsUserAccountProfileView : ReactiveUserControl<SettingsUserAccountProfileViewModel> {
    public SettingsUserAccountProfileView() {
        this.InitializeComponent();
        this.WhenActivated(disposable => {
            this.BindCommand(ViewModel, viewModel => viewModel.EditAvatarCommand, view => view.ButtonEditAvatar)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.DeleteAvatarCommand, view => view.ButtonDeleteAvatar)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Avatar, view => view.ImageAvatar.ImageSource)
                .DisposeWith(disposable);
            // Both avatar buttons take their IsEnabled value from the same HasSettingsPermission
            // flag.
            this.OneWayBind(ViewModel, viewModel => viewModel.HasSettingsPermission, view => view.ButtonEditAvatar.IsEnabled)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.HasSettingsPermission, view => view.ButtonDeleteAvatar.IsEnabled)
                .DisposeWith(disposable);
            // The name and email fields are bound one way only, so text typed into these boxes is
            // not written back to the view model.
            this.OneWayBind(ViewModel, viewModel => viewModel.FirstName, view => view.TextBoxFirstName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.LastName, view => view.TextBoxLastName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Email, view => view.TextBoxEmail.Text)
                .DisposeWith(disposable);
        });
    }
}
