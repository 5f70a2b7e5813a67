/*
 * Binds the hangup and door-opening buttons of a door line call to commands on its view model. The
 * bindings live only while the control is active.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.CallActions
{
    /// <summary>
    /// Interaktionslogik für DoorLineCallActionView.xaml
    /// </summary>
    public partial class DoorLineCallActionView : ReactiveUserControl<DoorLineCallActionViewModel>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DoorLineCallActionView()
        {
            this.InitializeComponent();

            // Each activation makes fresh bindings, which are disposed on deactivation.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                        viewModel => viewModel.CommandHangup,
                        view => view.ButtonHangup)
                    .DisposeWith(disposable);

                // Opening the door is a separate command from hanging up, so the view model
                // controls whether each button is enabled.
                this.BindCommand(ViewModel,
                        viewModel => viewModel.CommandOpenDoor,
                        view => view.ButtonOpenDoor)
                    .DisposeWith(disposable);
            });
        }
    }
}
