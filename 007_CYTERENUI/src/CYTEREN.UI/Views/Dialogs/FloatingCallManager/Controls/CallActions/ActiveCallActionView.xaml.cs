/*
 * Wires the call actions for an active call to its view model, so each button runs a command on
 * the view model. All bindings are created when the control is activated and disposed together
 * when it is deactivated. The view model is also pushed into DataContext for bindings that rely on
 * it.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.CallActions
{
    /// <summary>
    /// Interaktionslogik für ActiveCallActionView.xaml
    /// </summary>
    public partial class ActiveCallActionView : ReactiveUserControl<ActiveCallActionViewModel>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActiveCallActionView()
        {
            // Builds the named buttons from the markup, which the command bindings below refer to.
            this.InitializeComponent();

            // Tying each binding to the activation's disposable removes it on deactivation, so
            // repeated activations do not stack handlers.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                        viewModel => viewModel.HangupCallCommand,
                        view => view.ButtonHangup)
                    .DisposeWith(disposable);

                // The normal, parked and conference hangup buttons all share one command, so each
                // runs the same action and follows the same enabled state.
                this.BindCommand(ViewModel,
                        viewModel => viewModel.HangupCallCommand,
                        view => view.ButtonHangupParked)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.HangupCallCommand,
                        view => view.ButtonHangupConference)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.ToggleMuteMicrophoneCommand,
                        view => view.ButtonMicrophone)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.ResumeOrAnswerCallCommand,
                        view => view.ButtonResume)
                    .DisposeWith(disposable);

                // WhenAnyValue emits the current view model and every later replacement, so
                // DataContext keeps following ViewModel.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
