/*
 * Code-behind for one chat message bubble. While the view is active, it binds view-model
 * properties to the named controls and routes clicks to a view-model command. Everything
 * registered in the activation block is disposed on deactivation, so bindings do not outlive the
 * visual.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

public partial class ChatMessageView
{
    public ChatMessageView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Mouse-up carries no useful payload, so it is mapped to Unit to match the command's
            // input type. ReactiveUI's InvokeCommand skips execution while the command cannot
            // execute.
            ContentControlMessage.Events().MouseLeftButtonUp
                .Select(_ => System.Reactive.Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandExecuteChatMessageAction)
                .DisposeWith(disposable);

            // Outbound messages sit on the right and incoming ones on the left.
            this.OneWayBind(ViewModel, viewModel => viewModel.Outbound, view => view.HorizontalAlignment,
                    outbound => outbound ? HorizontalAlignment.Right : HorizontalAlignment.Left)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            // ToShortTimeString follows the current culture, so the same timestamp may read "2:05
            // PM" or "14:05".
            this.OneWayBind(ViewModel, viewModel => viewModel.Timestamp, view => view.TextBlockTime.Text,
                    timestamp => timestamp.ToShortTimeString())
                .DisposeWith(disposable);
            // The Inverse hint shows the incoming border only when Outbound is false.
            this.OneWayBind(ViewModel, viewModel => viewModel.Outbound, view => view.BorderIncoming.Visibility,
                    BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // Let parent view know which child view model we represent
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
