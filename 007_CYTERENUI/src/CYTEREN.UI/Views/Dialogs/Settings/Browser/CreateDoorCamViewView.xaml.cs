/*
 * Wires the door camera view dialog to its view model. The save and cancel buttons run its submit
 * and cancel commands, and the title and address text boxes are bound both ways.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

namespace CYTEREN.UI.Views.Dialogs.Settings.Browser;

/// <inheritdoc cref="ReactiveUserControl{TViewModel}" />
public partial class CreateDoorCamViewView : ReactiveUserControl<CreateDoorCamViewViewModel>
{
    /// <inheritdoc />
    public CreateDoorCamViewView()
    {
        InitializeComponent();

        // The bindings exist only while the view is activated and are disposed on deactivation.
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Title, view => view.TextBoxTitle.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Url, view => view.TextBoxUrl.Text)
                .DisposeWith(disposable);
        });
    }
}
