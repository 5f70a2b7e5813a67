/*
 * Binds the two actions offered for an inactive conference call, hanging it up and joining it, to
 * view model commands. The bindings exist only while the control is active.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.CallActions
{
    /// <summary>
    /// Interaktionslogik für ConferenceInactiveCallActionView.xaml
    /// </summary>
    public partial class ConferenceInactiveCallActionView : ReactiveUserControl<ConferenceInactiveCallActionViewModel>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConferenceInactiveCallActionView()
        {
            this.InitializeComponent();

            // Disposing these bindings with the activation scope detaches the buttons from the
            // view model when the control deactivates.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                        viewModel => viewModel.CommandHangupConferenceCall,
                        view => view.ButtonHangupConferenceCall)
                    .DisposeWith(disposable);

                // Unlike the active call view, this view does not copy the view model into
                // DataContext.
                this.BindCommand(ViewModel,
                        viewModel => viewModel.CommandJoinConference,
                        view => view.ButtonJoinConference)
                    .DisposeWith(disposable);
            });
        }
    }
}
