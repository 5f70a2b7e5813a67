/*
 * Connects the forward-call menu's controls to its view model while the view is active. Pressing
 * Enter in the search box or clicking the forward button runs the forward command, the status
 * field list mirrors the view model, and the search text syncs both ways. Each binding is disposed
 * when the view deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Forward;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ForwardActionMenuView : ReactiveUserControl<ForwardActionMenuViewModel>
{
    public ForwardActionMenuView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Enter key-ups become Unit values, and InvokeCommand runs the command only when it
            // can execute.
            TextBoxSearch
                .Events()
                .KeyUp
                .Where(x => x.Key == Key.Enter)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.CommandForwardCall)
                .DisposeWith(disposable);

            this
                .BindCommand(ViewModel, viewModel => viewModel.CommandForwardCall, view => view.ButtonForwardCall)
                .DisposeWith(disposable);

            this
                .OneWayBind(ViewModel, viewModel => viewModel.StatusFieldViewModels, view => view.ItemsControlStatusFields.ItemsSource)
                .DisposeWith(disposable);

            // Two-way binding: typing updates SearchTerm, and changes to SearchTerm refresh the
            // box.
            this
                .Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                .DisposeWith(disposable);
        });
    }
}
