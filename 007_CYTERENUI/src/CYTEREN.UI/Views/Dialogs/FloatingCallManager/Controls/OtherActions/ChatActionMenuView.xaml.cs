/*
 * Provides a chat message box and send button, wiring the button to the view model's send command
 * and the text box to its pending message while the control is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
    /// <summary>
    ///     Interaction logic for ChatActionMenuView.xaml
    /// </summary>
    public partial class ChatActionMenuView : ReactiveUserControl<ChatActionMenuViewModel>
    {
        public ChatActionMenuView()
        {
            InitializeComponent();

            // Each binding is added to the activation disposable, so it is released when the
            // control deactivates.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, viewModel => viewModel.CommandSendMessage, view => view.ButtonSendMessage)
                    .DisposeWith(disposable);

                // Two-way, so typed text updates ChatMessageToSend and changes made by the view
                // model show in the box.
                this.Bind(ViewModel, viewModel => viewModel.ChatMessageToSend, view => view.TextBoxSendMessage.Text)
                    .DisposeWith(disposable);
            });
        }
    }
}
