/*
 * Shows the add-chat-session dialog by binding the view model's choices as the tabs of a tab
 * control while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs
{
    /// <summary>
    /// Interaktionslogik für "AddChatSessionView.xaml".
    /// </summary>
    public partial class AddChatSessionView : ReactiveUserControl<AddChatSessionViewModel>
    {
        public AddChatSessionView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Each entry in AddChatSessionChoices becomes one tab, and the list is rebound if
                // ViewModel is replaced while the view is active.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.AddChatSessionChoices,
                    view => view.TabControlNewChatSessionChoices.ItemsSource)
                    .DisposeWith(disposable);
            });
        }
    }
}
