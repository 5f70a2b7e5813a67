/*
 * Wires the close-confirmation dialog's buttons and check box to its view model while the control
 * is active, and registers every binding with the activation's disposable so each one is torn down
 * on deactivation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Messages;

namespace CYTEREN.UI.Views.Dialogs.Messages;

/// <summary>
/// Interaction logic for CloseMessageView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class CloseMessageView: ReactiveUserControl<CloseMessageViewModel>
{
    public CloseMessageView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.BindCommand(this.ViewModel,
                    viewModel => viewModel.CancelCommand,
                    view => view.ButtonCancel)
                .DisposeWith(disposable);

            this.BindCommand(this.ViewModel,
                    viewModel => viewModel.SubmitCommand,
                    view => view.ButtonSubmit)
                .DisposeWith(disposable);

            // This is a two-way binding, so toggling the check box writes SuppressCloseMessage and
            // a change in the view model updates IsChecked.
            this.Bind(this.ViewModel,
                    viewModel => viewModel.SuppressCloseMessage,
                    view => view.CheckBoxShowCloseMessage.IsChecked)
                .DisposeWith(disposable);
        });
    }
}
