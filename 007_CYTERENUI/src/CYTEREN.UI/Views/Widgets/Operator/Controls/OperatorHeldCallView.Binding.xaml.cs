/*
 * Shows a held call: the resume button runs the view model's resume command, and text blocks show
 * the peer's name, number, note and call duration.
 */
using System.Windows;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Operator.Controls;
using CYTEREN.UI.Helper.Converters.TypeConverters;

namespace CYTEREN.UI.Views.Widgets.Operator.Controls
{

    public partial class OperatorHeldCallView :
        ReactiveUserControl<OperatorHeldCallViewModel>
    {

        public OperatorHeldCallView()
        {
            // Creates the named controls that the bindings below target.
            InitializeComponent();

            // Bindings are created on each activation and, through DisposeWith, released on
            // deactivation.
            this.WhenActivated(disposable =>
            {

                this.BindCommand(ViewModel, vm => vm.CommandResumeCall, v => v.ButtonResumeCall).DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.CallParticipantProxy.PeerName, v => v.TextBlockName.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.CallParticipantProxy.PeerNumber, v => v.TextBlockNumber.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.CallParticipantProxy.Note, v => v.TextBlockNote.Text).DisposeWith(disposable);
                // The same note also feeds the tooltip.
                this.OneWayBind(ViewModel, vm => vm.CallParticipantProxy.Note, v => v.TextBlockNote.ToolTip).DisposeWith(disposable);
                // The duration TimeSpan becomes text only through TimeSpanTypeConverter.
                this.OneWayBind(ViewModel, vm => vm.CallDuration, v => v.TextBlockCallDuration.Text, null, new TimeSpanTypeConverter()).DisposeWith(disposable);
            });
        }

    }
}
