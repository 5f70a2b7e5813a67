/*
 * Hosts a chat conversation dialog by passing the view model's ChatSessionContent to a nested
 * content control as its view model. It also mirrors the view model into DataContext, and both
 * bindings last only while the view is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs
{
    /// <summary>
    /// Interaktionslogik für "ChatConversationView.xaml".
    /// </summary>
    public partial class ChatConversationView : ReactiveUserControl<ChatConversationViewModel>
    {
        #region construction and disposal

        public ChatConversationView()
        {
            InitializeComponent();
            
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionContent, view => view.ContentControlChatSessionContent.ViewModel)
                    .DisposeWith(disposable);

                // This re-runs on each ViewModel change, so XAML binding expressions resolve
                // against the current view model.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
        #endregion
    }
}
