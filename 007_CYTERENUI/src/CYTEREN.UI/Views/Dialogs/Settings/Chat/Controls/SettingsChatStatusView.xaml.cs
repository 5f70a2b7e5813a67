/*
 * Keeps the chat status settings controls in step with a SettingsChatStatusViewModel while the
 * control is active. Check boxes and text boxes for auto-away and auto-presence options are bound
 * both ways. The office contact card check box is bound both ways for its checked state and one
 * way for whether it is enabled.
 */
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Chat.Controls;

/// <summary>
/// Logic for SettingsChatStatusView.xaml
/// </summary>
public partial class SettingsChatStatusView : ReactiveUserControl<SettingsChatStatusViewModel>
{
    public SettingsChatStatusView()
    {
        InitializeComponent();

        // Bindings are made on each activation and added to the activation's disposable, so
        // deactivation removes them and a later activation does not stack duplicate subscriptions.
        this.WhenActivated(disposable =>  {

            // Two-way binding, so a click writes to the view model and a view model change updates
            // the check box.
            this.Bind(ViewModel, viewModel => viewModel.AutoAwayIdle, view => view.CheckBoxAutoAwayIdle.IsChecked)
                    .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoAwayScreenSaver, view => view.CheckBoxAutoAwayScreenSaver.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoAwayComputerLocked, view => view.CheckBoxAutoAwayComputerLocked.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoAwayMessage, view => view.TextBoxAutoAwayMessage.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoAwayOutlookMeeting, view => view.CheckBoxAutoAwayOutlookMeeting.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoPresenceOutlookMeetingMessage, view => view.TextBoxAutoPresenceOutlookMeetingMessage.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.AutoPresenceOfflineMessage, view => view.TextBoxAutoPresenceOfflineMessage.Text)
                .DisposeWith(disposable);

            // This check box reflects and sets IsImProviderActivated.
            this.Bind(ViewModel, viewModel => viewModel.IsImProviderActivated, view => view.CheckBoxSupportOfficeContactCard.IsChecked)
                .DisposeWith(disposable);

            // One-way only: the view reads CanSupportOfficeContactCards to enable or disable the
            // check box and never writes it back.
            this.OneWayBind(ViewModel, viewModel => viewModel.CanSupportOfficeContactCards, view => view.CheckBoxSupportOfficeContactCard.IsEnabled)
                .DisposeWith(disposable);

        });
    }
}
