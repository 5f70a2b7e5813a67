/*
 * Shows and edits five hotkey settings from the view model. Each hotkey has a label that only
 * displays its value and a hotkey text box that edits it, and both are bound to the same view
 * model property while the control is active.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Personalization.Controls;

public partial class SettingsPersonalizationHotkeysView : ReactiveUserControl<SettingsPersonalizationHotKeysViewModel>
{
    public SettingsPersonalizationHotkeysView()
    {
        // Must run before the bindings, because they refer to the named labels and text boxes that
        // this call creates from the XAML.
        InitializeComponent();

        // Bindings are made each time the view activates and disposed on deactivation through the
        // shared disposable.
        this.WhenActivated(disposable =>
        {
            // One-way: the label's Content follows the view model and never writes back to it.
            this.OneWayBind(ViewModel, viewModel => viewModel.DialSelectedNumberHotKey, view => view.LabelDialSelectedNumber.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.DialNumberFromClipboardHotKey, view => view.LabelDialNumberFromClipboard.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.AcceptSoftphoneCallHotKey, view => view.LabelAcceptSoftphoneCall.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.DisconnectCurrentCallHotKey, view => view.LabelDisconnectCurrentCall.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.ToggleViewHotKey, view => view.LabelToggleView.Content).DisposeWith(disposable);

            // Two-way: a hotkey typed in a box is written to the view model property, and the
            // matching label then shows the new value.
            this.Bind(ViewModel, viewModel => viewModel.DialSelectedNumberHotKey, view => view.HotKeyTextBoxDialSelectedNumber.HotKey).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.DialNumberFromClipboardHotKey, view => view.HotKeyTextBoxDialNumberFromClipboard.HotKey).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.AcceptSoftphoneCallHotKey, view => view.HotKeyTextBoxAcceptSoftphoneCall.HotKey).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.DisconnectCurrentCallHotKey, view => view.HotKeyTextBoxDisconnectCurrentCall.HotKey).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.ToggleViewHotKey, view => view.HotKeyTextBoxToggleView.HotKey).DisposeWith(disposable);
        });
    }
}
