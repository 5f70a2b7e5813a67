/*
 * Binds the peer-to-peer chat tab's ChatSessionEntities to a list and ties a search box to
 * UserFilterTerm while the control is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs.Controls;

public partial class AddPeerToPeerChatSessionTabView : ReactiveUserControl<AddPeerToPeerChatSessionTabViewModel>
{
    public AddPeerToPeerChatSessionTabView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionEntities,
                    view => view.ItemsControlAvailableUser.ItemsSource)
                .DisposeWith(disposable);

            // This binding is two-way: typing in the search box updates UserFilterTerm, and
            // changes to the term in the view model show in the box.
            this.Bind(ViewModel, viewModel => viewModel.UserFilterTerm, view => view.SearchTextBoxFilterUser.Text)
                .DisposeWith(disposable);                       
        });
    }
}
