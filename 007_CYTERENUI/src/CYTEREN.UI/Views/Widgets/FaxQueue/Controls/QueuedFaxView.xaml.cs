/*
 * Shows one queued fax and connects its remove and manual-send buttons to view model commands. All
 * bindings are one-way from view model to view and exist only while the control is active. The
 * activation scope disposes them on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.FaxQueue.Controls;

namespace CYTEREN.UI.Views.Widgets.FaxQueue.Controls;

public partial class QueuedFaxView : ReactiveUserControl<QueuedFaxViewModel>
{

    public QueuedFaxView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Commands

            this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandRemoveQueuedFax,
                    view => view.ButtonRemoveQueuedFax)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandSendQueuedFaxManually,
                    view => view.ButtonSendQueueFaxManually)
                .DisposeWith(disposable);

            // Properties

            this.OneWayBind(ViewModel, 
                    viewModel => viewModel.FilePath,
                    view => view.TextBlockFilePath.Text)
                .DisposeWith(disposable);

            // The same path is also shown as a tooltip, so the full value is readable on hover.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.FilePath,
                    view => view.TextBlockFilePath.ToolTip)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.FaxNumber,
                    view => view.TextBlockFaxNumber.Text)
                .DisposeWith(disposable);

            // Timestamp is bound straight to Text, so whatever string the binding produces is what
            // the user sees.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Timestamp,
                    view => view.TextBlockTimestamp.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Info,
                    view => view.TextBlockInfo.Text)
                .DisposeWith(disposable);

            // Info feeds both the text and its tooltip, so the two always show the same value.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Info,
                    view => view.TextBlockInfo.ToolTip)
                .DisposeWith(disposable);
        });
    }
}
