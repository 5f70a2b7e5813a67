/*
 * Wires the outgoing-call panel's hang-up button to the view model's hang-up command for as long
 * as the control is active.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.CallActions
{
    public partial class OutgoingCallActionView : ReactiveUserControl<OutgoingCallActionViewModel>
    {
        #region --------------------------------------------------------------- Constructors -------------------------------------------------

        public OutgoingCallActionView()
        {
            this.InitializeComponent();

            // The binding is tied to the activation disposable, so it is dropped on deactivation
            // and recreated on the next activation.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(this.ViewModel,
                                 viewModel => viewModel.HangupCallCommand,
                                 view => view.ButtonHangup)
                    .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
