/*
 * Binds a general message dialog to its view model while the view is active. The header and body
 * text, the button captions and the button visibility flow one way from the view model, and the
 * two buttons run the submit and cancel commands.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.Messages;

/// <summary>
/// Interaktionslogik für MessageView.xaml
/// </summary>
public partial class MessageView
{
    public MessageView()
    {
        InitializeComponent();
        
        // Each binding is added to the disposable so that it is torn down when the view
        // deactivates.
        this.WhenActivated((CompositeDisposable disposable) =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel!.SubmitCommand, view => view.ButtonSubmit).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel!.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel!.Header, view => view.TextBlockHeader.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel!.Text, view => view.TextBlockText.Text).DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel!.SubmitText, view => view.ButtonSubmit.Content).DisposeWith(disposable);
            // A hidden button is collapsed rather than hidden, so it takes no layout space; for
            // example, ShowSubmitButton false leaves only the cancel button.
            this.OneWayBind(ViewModel, viewModel => viewModel!.ShowSubmitButton, view => view.ButtonSubmit.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel!.CancelText, view => view.ButtonCancel.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel!.ShowCancelButton, view => view.ButtonCancel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
        });
    }
}
