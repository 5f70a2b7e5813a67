/*
 * Wires the logout confirmation dialog to its view model while the view is active: the cancel and
 * submit buttons run the view model's commands, and the checkbox stays in sync with
 * SuppressLogoutMessage.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.Messages;

/// <summary>
/// Interaktionslogik für LogoutMessageView.xaml
/// </summary>
public partial class LogoutMessageView
{
    public LogoutMessageView()
    {
        InitializeComponent();
        
        this.WhenActivated((CompositeDisposable disposable) =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel!.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel!.SubmitCommand, view => view.ButtonSubmit).DisposeWith(disposable);

            // Two-way binding: ticking the checkbox writes back to SuppressLogoutMessage, and
            // changes in the view model update the checkbox.
            this.Bind(ViewModel, 
                viewModel => viewModel!.SuppressLogoutMessage, 
                view => view.CheckBoxShowLogoutMessage.IsChecked).DisposeWith(disposable);
        });
    }
}
