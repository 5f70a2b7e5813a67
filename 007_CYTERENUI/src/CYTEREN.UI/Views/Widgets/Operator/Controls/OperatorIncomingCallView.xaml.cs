/*
 * Wires the incoming-call panel to its view model while the view is active: the accept, reject and
 * forward buttons run the matching commands, and the caller's details, note and search results are
 * shown one way. The search text is bound both ways. Pressing Return in the search box runs the
 * same forward command as the forward button. Every binding is disposed with the activation scope,
 * so deactivating the view detaches it from the view model.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using CYTEREN.UI.ViewModels.Widgets.Operator.Controls;
using ReactiveUI;
using System.Windows.Input;

namespace CYTEREN.UI.Views.Widgets.Operator.Controls;

public partial class OperatorIncomingCallView
{
    public OperatorIncomingCallView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // KeyUp is filtered to Return and mapped to Unit, so the command gets no key data as
            // its parameter. InvokeCommand only runs the command when it can execute.
            TextBoxSearch.Events()
                .KeyUp.Where(x => x.Key == Key.Return)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.CommandForwardCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandRejectCall, view => view.ButtonRejectCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandAcceptCall, view => view.ButtonAcceptCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandForwardCall, view => view.ButtonForwardCall)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);
            
            // With the Inverse hint, the number is hidden when IsReturnedBlindTransfer is true.
            // The next binding shows the returned-transfer panel in exactly that case, so only one
            // of the two is visible.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.IsReturnedBlindTransfer,
                    view => view.TextBlockNumber.Visibility,
                    BooleanToVisibilityHint.Inverse,
                    new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            
            // A null hint keeps the plain mapping, where true means visible.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.IsReturnedBlindTransfer,
                    view => view.StackPanelReturnedBlindTransfer.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            
            this.OneWayBind(
                ViewModel,
                viewModel => viewModel.ReturnedBlindTransferDestination,
                view => view.TextBlockReturnedBlindTransferDestination.Text)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.Note, view => view.TextBlockNote.Text)
                .DisposeWith(disposable);
            
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.SearchResults,
                    view => view.ItemsControlSearchResults.ItemsSource)
                .DisposeWith(disposable);
         
            // Two-way: typing updates SearchTerm, and changes made by the view model rewrite the
            // box.
            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                .DisposeWith(disposable);
        });
    }
}
