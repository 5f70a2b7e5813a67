/*
 * Wires the add-conference dialog's controls to its view model while the view is active. Buttons
 * go to commands, text boxes and the occurrence combo box bind both ways, and search results and
 * selected participants flow one way into lists. A chosen search result goes through an event
 * pipeline that closes the popup and passes the item to the add-participant command. Every
 * subscription joins the activation disposable, so all of them end on deactivation.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;

namespace CYTEREN.UI.Views.Widgets.Conferences.Dialogs;

public partial class AddConferenceView : ReactiveUserControl<AddConferenceViewModel>
{
    public AddConferenceView()
    {
        InitializeComponent();

        // Each subscription is rebuilt on every activation. The event pipeline lets through only
        // selections made by mouse or the Return key. It drops selected items that are not an
        // EntityStatusFieldViewModel, and it closes the popup before CommandAddParticipant
        // receives the item.
        this.WhenActivated(disposable =>
        {
            // Sometimes the WhenPostSelectionFinished does not work correctly, thus making this event based.
            Observable.FromEventPattern(CustomSearchTextBox, "PostSelectionFinished")
                .Where(x => x.EventArgs is PostSelectionFinishedArgs { EventCause: EventCause.Mouse or EventCause.KeyboardReturn })
                .Select(_ => CustomSearchTextBox.SelectedItem as ViewModels.Controls.EntityStatusFieldViewModel)
                .WhereNotNull()
                .Do(_ => CustomSearchTextBox.ClosePopup())
                .InvokeCommand(ViewModel, x => x.CommandAddParticipant)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandAddManuallyConferenceParticipant, view => view.ButtonAddManuallyConferenceParticipant)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonSave)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);

            // SelectedOccurence and SelectedTime are two-way, so a change made by the user or by
            // the view model shows on the other side.
            this.Bind(ViewModel, viewModel => viewModel.SelectedOccurence, view => view.ComboBoxOccurence.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.CustomSearchTextBox.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.CustomSearchTextBox.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.ConferenceName, view => view.TextBoxConferenceName.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedTime, view => view.TextBoxTime.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.SelectedParticipantViewModels, view => view.ItemsControlParticipants.ItemsSource)
                .DisposeWith(disposable);

            // Copies ViewModel into DataContext, and copies it again whenever it is reassigned, so
            // bindings based on DataContext use the same instance as these bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
