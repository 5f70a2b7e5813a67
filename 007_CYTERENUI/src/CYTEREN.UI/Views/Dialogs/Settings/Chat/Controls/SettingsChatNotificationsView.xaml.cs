/*
 * Links the chat notification settings control to its view model while the view is active, keeping
 * two check boxes and two view model flags in step until deactivation disposes the bindings.
 */
using System.Reactive.Disposables;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Settings.Chat.Controls;

public partial class SettingsChatNotificationsView
{
    public SettingsChatNotificationsView()
    {
        InitializeComponent();

        // MVVM
        this.WhenActivated(disposable =>
        {
            // Bind is two-way, so ticking or clearing the box writes the flag back to the view
            // model.
            this.Bind(ViewModel,
                    viewModel => viewModel.ShowNotificationOnNewChatMessage,
                    view => view.CheckBoxShowNotification.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    viewModel => viewModel.PlaySoundOnNewChatMessage,
                    view => view.CheckBoxPlaySound.IsChecked)
                .DisposeWith(disposable);
        });
    }
}
