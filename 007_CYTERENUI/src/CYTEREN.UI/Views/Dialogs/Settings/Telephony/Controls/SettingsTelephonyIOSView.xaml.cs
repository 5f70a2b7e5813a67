/*
 * Displays the iOS telephony connection settings without editing. After activation, four one-way
 * bindings push NetworkHost, LoginId, WebPort and UciPort from the view model into text blocks,
 * refreshing them whenever the view model reports a change.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

/// <summary>
///     Interaction logic for SettingsTelephonyIOSView.xaml
/// </summary>
public partial class SettingsTelephonyIOSView
{
    public SettingsTelephonyIOSView()
    {
        InitializeComponent();

        // The bindings are created inside WhenActivated and added to its disposable, so they are
        // torn down when the view deactivates and rebuilt on each re-activation.
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.NetworkHost,
                    view => view.TextBlockServer.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.LoginId,
                    view => view.TextBlockLoginId.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.WebPort,
                    view => view.TextBlockWebPort.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.UciPort,
                    view => view.TextBlockPort.Text)
                .DisposeWith(disposable);
        });
    }
}
