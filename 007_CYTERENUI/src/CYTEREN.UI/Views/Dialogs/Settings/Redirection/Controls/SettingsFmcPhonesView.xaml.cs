/*
 * Code-behind for the FMC phone settings control. On activation it wires the create button to its
 * command and fills the item list from FmcPhoneViewModels. IsFmcEditGranted decides whether the
 * editing controls or the insufficient-permission notice is shown. All bindings are disposed when
 * the view deactivates.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls;

/// <summary>
/// Interaction logic for SettingsFmcPhonesView.xaml
/// </summary>
public partial class SettingsFmcPhonesView
{
    public SettingsFmcPhonesView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.CommandCreateFmcPhoneSetting, view => view.ButtonCreateFmcPhoneSetting)
                .DisposeWith(disposable);
            
            // Inverse flips the flag, so the notice is visible only when edit rights are missing:
            // false gives Visible and true gives Collapsed.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFmcEditGranted, view => view.TextBlockInsufficientPermission.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            // With no hint the converter maps true to Visible and false to Collapsed, so the
            // button and the list below appear only with edit rights.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFmcEditGranted, view => view.ButtonCreateFmcPhoneSetting.Visibility, null, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFmcEditGranted, view => view.ItemsControlFmcPhoneSettings.Visibility, null, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FmcPhoneViewModels, view => view.ItemsControlFmcPhoneSettings.ItemsSource)
                .DisposeWith(disposable);
        });
    }
}
