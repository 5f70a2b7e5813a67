/*
 * Wires the manual-participant dialog while it is active: submit and cancel buttons to the view
 * model's commands, the phone number text box two-way to PhoneNumber, and the view model into
 * DataContext. All bindings are disposed on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;

namespace CYTEREN.UI.Views.Widgets.Conferences.Dialogs;

public partial class AddParticipantManuallyView : ReactiveUserControl<AddParticipantManuallyViewModel>
{
    public AddParticipantManuallyView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonSubmit)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, viewModel => viewModel.PhoneNumber, view => view.TextBoxPhoneNumber.Text)
                .DisposeWith(disposable);

            // DataContext follows ViewModel whenever it is reassigned.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
