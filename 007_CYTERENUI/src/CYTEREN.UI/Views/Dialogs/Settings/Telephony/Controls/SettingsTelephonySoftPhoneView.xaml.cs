/*
 * Code-behind for the soft phone telephony settings, binding three checkboxes to the view model
 * while the view is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

/// <summary>
/// Interaction logic for SettingsTelephonySoftPhoneView.xaml
/// </summary>
public partial class SettingsTelephonySoftPhoneView
{
    public SettingsTelephonySoftPhoneView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // The login and accepting-call options are enabled only while UseSoftPhone is true.
            // Disabling them does not clear their checked values, which stay two-way bound below.
            this.OneWayBind(ViewModel, viewModel => viewModel.UseSoftPhone, view => view.CheckBoxSelectSoftPhoneOnLogin.IsEnabled)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.UseSoftPhone, view => view.CheckBoxSelectSoftPhoneOnAcceptingCall.IsEnabled)
                .DisposeWith(disposable);

            // Two-way, so ticking this box updates UseSoftPhone, and through it the enabled state
            // of the other two boxes.
            this.Bind(ViewModel, viewModel => viewModel.UseSoftPhone, view => view.CheckBoxUseSoftPhone.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.SelectSoftPhoneOnLogin, view => view.CheckBoxSelectSoftPhoneOnLogin.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.SelectSoftPhoneOnAcceptingCall, view => view.CheckBoxSelectSoftPhoneOnAcceptingCall.IsChecked)
                .DisposeWith(disposable);
        });
    }
}
