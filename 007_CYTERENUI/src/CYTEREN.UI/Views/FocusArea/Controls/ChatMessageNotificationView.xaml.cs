/*
 * Binds the chat message notification control to its view model during activation. The remove,
 * show-related-chat and send buttons run the matching commands. The image, title, time and message
 * flow one way into the view. The reply text box is bound both ways with ChatMessageToSend.
 * Pressing Return with no modifier runs the same send command as the send button, and every
 * binding is disposed with the activation scope.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using CYTEREN.UI.ViewModels.FocusArea.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace CYTEREN.UI.Views.FocusArea.Controls
{
    /// <summary>
    /// Interaction logic for ChatMessageNotificationView.xaml
    /// </summary>
    public partial class ChatMessageNotificationView
    {
        public ChatMessageNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // PreviewKeyDown tunnels, so this sees Return before the focused child control
                // handles it. Return combined with Shift or any other modifier is filtered out and
                // does not send. The key event arguments are replaced by Unit so only the trigger
                // reaches the command. InvokeCommand runs the command only when it can execute.
                this.Events()
                    .PreviewKeyDown
                    .Where(e => e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this.ViewModel,
                        x => x.CommandSendChatMessage)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandRemoveNotification,
                        view => view.ButtonRemoveNotification)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandShowRelatedChat,
                        view => view.ButtonShowRelatedChat)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandSendChatMessage,
                        view => view.ButtonSendChatMessage)
                    .DisposeWith(disposable);
                
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.ImageUri,
                        view => view.Image.Source)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Timestamp,
                        view => view.TextBlockTime.Text,
                        timestamp => timestamp.ToShortTimeString())
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Title,
                        view => view.TextBlockChatName.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Message,
                        view => view.TextBlockMessage.Text)
                    .DisposeWith(disposable);

                // The same Message value also feeds the tooltip, so hovering over the text block
                // shows the message text.
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Message,
                        view => view.TextBlockMessage.ToolTip)
                    .DisposeWith(disposable);

                // Two-way binding: text typed in the box updates ChatMessageToSend, which the
                // Return handler and the send button act on, and view model changes to that
                // property show in the box.
                this.Bind(this.ViewModel,
                        viewModel => viewModel.ChatMessageToSend,
                        view => view.TextBoxSendMessage.Text)
                    .DisposeWith(disposable);
            });
        }
    }
}
