/*
 * Tab of the temporary multi-user chat dialog that lists the available chat session entities,
 * filters them by a search term, and offers a button to create the chat. All bindings live only
 * while the view is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs.Controls;

/// <summary>
/// Interaction logic for AddTemporaryMultiUserChatSessionTabView.xaml
/// </summary>
public partial class AddTemporaryMultiUserChatSessionTabView : ReactiveUserControl<AddTemporaryMultiUserChatSessionTabViewModel> {
    public AddTemporaryMultiUserChatSessionTabView() {
        this.InitializeComponent();
        this.WhenActivated(disposable => {
            this.BindCommand(this.ViewModel,
                    viewModel => viewModel.CommandCreateTemporaryMultiUserChat,
                    view => view.ButtonCreateMultiUserChat)
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel,
                    viewModel => viewModel.ChatSessionEntities,
                    view => view.ItemsControlAvailableUser.ItemsSource)
                .DisposeWith(disposable);
            // This binding is two-way: typing in the search box writes ChatParticipantFilterTerm,
            // and a change to the term in the view model rewrites the box.
            this.Bind(this.ViewModel,
                    viewModel => viewModel.ChatParticipantFilterTerm,
                    view => view.SearchTextBoxFilterUser.Text)
                .DisposeWith(disposable);
        });
    }
}
