/*
 * Connects a WPF user control to its view model through ReactiveUI: three buttons run the view
 * model's edit, duplicate and delete commands, and text blocks and a participant list show the
 * selected entry's conference. Each binding is created inside WhenActivated and disposed with that
 * activation's scope, so bindings end on deactivation and are built again on the next activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Conferences.Controls
{
    public partial class ConferenceDetailsView
        : ReactiveUserControl<ConferenceDetailsViewModel>
    {
        public ConferenceDetailsView()
        {
            // Runs first so the named elements exist before the bindings below refer to them.
            InitializeComponent();

            // Commands (Edit, Duplicate, Delete)
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, vm => vm.CommandEditConference, v => v.ButtonEditConference)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.CommandDuplicateConference, v => v.ButtonDuplicateConference)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.CommandDeleteConference, v => v.ButtonDeleteConference)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SelectedEntryViewModel.Conference.Name, v => v.TextBlockTitle.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SelectedEntryViewModel.Conference.StartTime, v => v.TextBlockStartTime.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SelectedEntryViewModel.Conference.ConferenceParticipants, v => v.ItemsControlParticipants.ItemsSource)
                    .DisposeWith(disposable);

                // Heading and list use the same IsModerator selector, for example true gives
                // Visible and false gives Collapsed, which also removes them from layout.
                this.OneWayBind(ViewModel, vm => vm.SelectedEntryViewModel.Conference.IsModerator, v => v.TextBlockParticipantTitle.Visibility, 
                    selector: isMod => isMod ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SelectedEntryViewModel.Conference.IsModerator, v => v.ItemsControlParticipants.Visibility,
                    selector: isMod => isMod ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);
            });
        }
    }
}
