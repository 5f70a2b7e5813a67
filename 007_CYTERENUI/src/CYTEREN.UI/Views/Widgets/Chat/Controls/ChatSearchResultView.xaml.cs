/*
 * Code-behind for a chat search result entry. While the view is active, it binds the result's
 * title, timestamp and matched messages to its controls. It also sets the DataContext to the view
 * model, which the parent view relies on.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

public partial class ChatSearchResultView
{
    public ChatSearchResultView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);
            // No converter is supplied here, unlike the short-time formatting in the message view.
            this.OneWayBind(ViewModel, viewModel => viewModel.Timestamp, view => view.TextBlockDate.Text)
                .DisposeWith(disposable);
            // Each matched message in the collection becomes one item rendered by the items
            // control.
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSearchResultMessages,
                    view => view.ItemsControlChatSearchResultMessages.ItemsSource)
                .DisposeWith(disposable);

            // Let parent view know which child view model we represent
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
