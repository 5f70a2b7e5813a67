/*
 * Connects a dialog for creating a web view entry to its view model through ReactiveUI bindings.
 * The bindings are made when the view activates and are disposed when it deactivates. Three
 * variable buttons send fixed placeholder text to one shared command. Save and cancel run their
 * own commands. One-way bindings control the panel's visibility and a checkbox's enabled state,
 * two-way bindings keep the form fields in sync, and DataContext follows ViewModel.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

namespace CYTEREN.UI.Views.Dialogs.Settings.Browser;

/// <inheritdoc cref="ReactiveUserControl{TViewModel}" />
public partial class CreateWebViewView : ReactiveUserControl<CreateWebViewViewModel>
{
    /// <inheritdoc />
    public CreateWebViewView()
    {
        // InitializeComponent creates the named controls that the bindings below point to, so it
        // has to run before activation.
        InitializeComponent();

        // Each binding is added to the activation disposable, so it is removed on deactivation and
        // made again on the next activation.
        this.WhenActivated(disposable =>
        {
            // Observable.Return gives the command a constant parameter, so clicking this button
            // runs the shared command with "$(callerId)".
            this.BindCommand(ViewModel, viewModel => viewModel.CallResponseUrlVariableCommand, view => view.ButtonVariableCallerId, Observable.Return("$(callerId)"))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CallResponseUrlVariableCommand, view => view.ButtonVariableCallerIdNational, Observable.Return("$(callerIdNational)"))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CallResponseUrlVariableCommand, view => view.ButtonVariableCallerIdCanonical, Observable.Return("$(callerIdCanonical)"))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);

            // Collapsed takes the call-response panel out of the layout completely while
            // IsCallResponse is false.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsCallResponse, view => view.StackPanelCallResponse.Visibility, isCallResponse => isCallResponse ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            // The checkbox can be used only while the selected display type is CommandLine, but
            // its checked value stays bound two-way further down.
            this.OneWayBind(ViewModel, viewModel => viewModel.SelectedDisplayType, view => view.CheckBoxExecuteSilentAsCommandLine.IsEnabled,
                    displayType => displayType == Services.WebViews.Models.WebViewDisplayType.CommandLine)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Title, view => view.TextBoxTitle.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Url, view => view.TextBoxUrl.Text)
                .DisposeWith(disposable);

            // This checkbox writes the same IsCallResponse that sets the panel's visibility above,
            // so ticking it shows the panel.
            this.Bind(ViewModel, viewModel => viewModel.IsCallResponse, view => view.CheckBoxCallResponse.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.CallResponseUrl, view => view.TextBoxCallResponseUrl.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.CallIdFilter, view => view.TextBoxCallIdFilter.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedCallState, view => view.ComboBoxCallState.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedCallDirection, view => view.ComboBoxCallDirection.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.ShowInCallMenu, view => view.CheckBoxShowInCallMenu.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.ExecuteSilentAsCommandLine, view => view.CheckBoxExecuteSilentAsCommandLine.IsChecked)
                .DisposeWith(disposable);

            // Copying ViewModel into DataContext lets XAML bindings that read DataContext see the
            // current view model, even after it is replaced.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposable);
        });
    }
}
