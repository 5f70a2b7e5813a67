/*
 * Wires an incoming-call panel's reject and answer buttons to the view model's commands while the
 * control is active. It also mirrors the view model into DataContext so the XAML bindings see the
 * same object. Every binding is created on activation and released together on deactivation.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.CallActions
{
    public partial class IncomingCallActionView : ReactiveUserControl<IncomingCallActionViewModel>
    {
        #region --------------------------------------------------------------- Constructors -------------------------------------------------

        public IncomingCallActionView()
        {
            this.InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.BindCommand(this.ViewModel,
                                 viewModel => viewModel.RejectCallCommand,
                                 view => view.ButtonReject)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel,
                                 viewModel => viewModel.AnswerCallCommand,
                                 view => view.ButtonAnswer)
                    .DisposeWith(disposable);

                // DataContext follows ViewModel on each change, null included, so plain XAML
                // bindings resolve against the object the commands come from.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposable);
            });
        }
        #endregion

    }

}
