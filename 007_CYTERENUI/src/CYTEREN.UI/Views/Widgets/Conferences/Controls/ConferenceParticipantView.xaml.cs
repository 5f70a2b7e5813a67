/*
 * Connects a conference participant's row controls to its view model, but only while the control
 * is active. The delete button invokes a command, and name, number and email flow one way into
 * text blocks. The two checkboxes sync both ways, and each is enabled only when a related value is
 * present. WhenActivated disposes every binding on deactivation.
 */
namespace CYTEREN.UI.Views.Widgets.Conferences.Controls;

using System.Reactive.Disposables;
using ReactiveUI;
using ViewModels.Widgets.Conferences.Controls;

public partial class ConferenceParticipantView : ReactiveUserControl<ConferenceParticipantViewModel>
{
    public ConferenceParticipantView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.CommandDeleteParticipant, view => view.ButtonDeleteParticipant)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Email, view => view.TextBlockEmail.Text)
                .DisposeWith(disposable);

            // The moderator checkbox is enabled only when UserId is non-empty, so both null and ""
            // disable it.
            this.OneWayBind(ViewModel, viewModel => viewModel.UserId, view => view.CheckBoxIsModerator.IsEnabled,
                    userId => !string.IsNullOrEmpty(userId))
                .DisposeWith(disposable);
            // Calling on start needs a number, so an empty or null Number disables this checkbox.
            this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.CheckBoxCallOnStart.IsEnabled,
                    number => !string.IsNullOrEmpty(number))
                .DisposeWith(disposable);

            // Two-way: ticking the box writes IsModerator back to the view model. Disabling the
            // box leaves its checked state untouched.
            this.Bind(ViewModel,
                    viewModel => viewModel.IsModerator,
                    view => view.CheckBoxIsModerator.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel,
                    viewModel => viewModel.CallOnStart,
                    view => view.CheckBoxCallOnStart.IsChecked)
                .DisposeWith(disposable);
        });
    }
}
