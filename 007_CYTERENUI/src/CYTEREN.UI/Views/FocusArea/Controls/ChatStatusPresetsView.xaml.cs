/*
 * Wires the chat-status preset controls to the view model while the view is active: the option and
 * preset collections fill the combo box and list box, selections and message text sync both ways,
 * and the add button runs the create command.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.FocusArea.Controls;

namespace CYTEREN.UI.Views.FocusArea.Controls
{
/// <summary>
/// Interaction logic for ChatStatusPresetsView.xaml
/// </summary>
public partial class ChatStatusPresetsView : ReactiveUserControl<ChatStatusPresetsViewModel>
{
    public ChatStatusPresetsView()
    {
        InitializeComponent();

        // Each binding joins the activation's disposable, so deactivation removes it and the next
        // activation binds afresh instead of stacking duplicates.
        this.WhenActivated(disposable =>
        {
            // The last expression is the command parameter, so a click passes whichever option the
            // combo box currently selects.
            this.BindCommand(ViewModel, viewModel => viewModel.CommandCreateChatStatusPreset,
                view => view.ButtonAddChatStatusPreset, viewModel => viewModel.SelectedChatStatusOption).DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.ChatStatusOptions, view => view.ComboBoxChatStatusImages.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatStatusPresets, view => view.ListBoxChatStatusPresets.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedChatStatusOption,
                    view => view.ComboBoxChatStatusImages.SelectedItem)
                .DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.NewChatStatusMessage,
                    view => view.TextBoxChatStatusMessage.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.SelectedChatStatusPreset,
                    view => view.ListBoxChatStatusPresets.SelectedItem)
                .DisposeWith(disposable);
        });
    }
}
}
