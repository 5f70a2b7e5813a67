using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony;

/// <summary>
/// Interaction logic for SettingsTelephonyView.xaml
/// </summary>
public partial class SettingsTelephonyView : ReactiveUserControl<SettingsTelephonyViewModel> {
    public SettingsTelephonyView() {
        InitializeComponent();

        ReactiveUI.ViewForMixins.WhenActivated(this, disposable => {
            this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);
        });
    }
}
