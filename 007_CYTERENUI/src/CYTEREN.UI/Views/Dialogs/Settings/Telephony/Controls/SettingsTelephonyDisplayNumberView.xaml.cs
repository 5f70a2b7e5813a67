/*
 * Lists the view model's phone number entries: on activation, PhoneNumberInfos becomes the
 * ItemsSource of an items control, which generates one item per entry, and the binding is dropped
 * on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

/// <summary>
///     Interaction logic for SettingsTelephonyDisplayNumberView.xaml
/// </summary>
public partial class SettingsTelephonyDisplayNumberView
{
    public SettingsTelephonyDisplayNumberView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.PhoneNumberInfos,
                    view => view.ItemsControlPhoneNumberInfos.ItemsSource)
                .DisposeWith(disposable);
        });
    }
}
