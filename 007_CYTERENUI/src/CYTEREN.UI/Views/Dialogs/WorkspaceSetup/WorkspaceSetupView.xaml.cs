/*
 * Code-behind for the workspace setup window, which wires the view model to its controls each time
 * the window activates and drops every binding on deactivation. The window answers three
 * confirmation interactions, GridEx error events are routed into a view model command, buttons run
 * reset, submit and cancel, and three lists of attachables fill three items controls. The icon
 * choice, title and grid frames are bound both ways, so edits in the window flow back into the
 * view model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;

namespace CYTEREN.UI.Views.Dialogs.WorkspaceSetup
{
    public partial class WorkspaceSetupView : ReactiveWindow<WorkspaceSetupViewModel>
    {
        public WorkspaceSetupView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposable =>
                    {
                        // The null-conditional skips registration, and its disposal, when no view
                        // model is set at activation; the handler stays tied to whichever view
                        // model was present then.
                        this.ViewModel?.ConfirmClosing.RegisterHandler(
                            interaction =>
                                {
                                    // The interaction input is a delegate that takes this window;
                                    // its bool? result, which may be null, is returned unchanged
                                    // as the output.
                                    bool? confirmed = interaction.Input(this);
                                    interaction.SetOutput(confirmed);
                                })
                            .DisposeWith(disposable);

                        this.ViewModel?.ConfirmReset.RegisterHandler(
                            interaction =>
                                {
                                    bool? confirmed = interaction.Input(this);
                                    interaction.SetOutput(confirmed);
                                })
                            .DisposeWith(disposable);

                        this.ViewModel?.ConfirmError.RegisterHandler(
                            interaction =>
                                {
                                    bool? confirmed = interaction.Input(this);
                                    interaction.SetOutput(confirmed);
                                })
                            .DisposeWith(disposable);

                        // The event is looked up by name through reflection when subscribed. The
                        // as-cast turns arguments of any other type into null, which is still sent
                        // to the command, and InvokeCommand only executes while the command can
                        // execute.
                        Observable.FromEventPattern(this.GridEx, "OnError")
                            .Select(x => x.EventArgs as GridExErrorEventArgs)
                            .InvokeCommand(this.ViewModel, x => x.CommandHandleGridExOnError)
                            .DisposeWith(disposable);

                        this.BindCommand(this.ViewModel, viewModel => viewModel.ResetCommand, view => view.ButtonReset)
                            .DisposeWith(disposable);

                        this.BindCommand(this.ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave)
                            .DisposeWith(disposable);

                        this.BindCommand(this.ViewModel, viewModel => viewModel.CancelAsyncCommand, view => view.ButtonClose)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.WorkspaceIcons, view => view.ComboBoxIcon.ItemsSource)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.Placeholder, view => view.GridEx.Placeholder)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.DefaultAttachables, view => view.ItemsControlDefaultAttachables.ItemsSource)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.WebViewAttachables, view => view.ItemsControlWebViewAttachables.ItemsSource)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.QueueAttachables, view => view.ItemsControlQueueAttachables.ItemsSource)
                            .DisposeWith(disposable);

                        // The null hint leaves the converter's default mapping, so true shows the
                        // queues expander and false collapses it.
                        this.OneWayBind(this.ViewModel, viewModel => viewModel.IsQueueAssigned, view => view.ExpanderQueues.Visibility, null, new BooleanToVisibilityTypeConverter())
                            .DisposeWith(disposable);

                        this.Bind(this.ViewModel, viewModel => viewModel.WorkspaceIconUri, view => view.ComboBoxIcon.SelectedItem)
                            .DisposeWith(disposable);

                        this.Bind(this.ViewModel, viewModel => viewModel.WorkspaceTitle, view => view.TextBoxWorkspaceTitle.Text)
                            .DisposeWith(disposable);

                        // Two-way: frames edited in GridEx are written back to the view model, and
                        // replacing Frames there updates the grid.
                        this.Bind(this.ViewModel, viewModel => viewModel.Frames, view => view.GridEx.GridFrames)
                            .DisposeWith(disposable);

                        this.WhenAnyValue(x => x.ViewModel)
                            .BindTo(this, x => x.DataContext)
                            .DisposeWith(disposable);
                    });
        }
    }
}
