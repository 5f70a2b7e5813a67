/*
 * Displays an item placed on the workspace: its title and icon come one-way from the view model,
 * and ButtonDetach runs DetachCommand. All bindings live only while the control is activated.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;

namespace CYTEREN.UI.Views.Dialogs.WorkspaceSetup.Controls
{
    public partial class WorkspaceSetupVisualView : ReactiveUserControl<WorkspaceSetupVisualViewModel>
    {
        public WorkspaceSetupVisualView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposable =>
                    {
                        this.BindCommand(this.ViewModel, viewModel => viewModel.DetachCommand, view => view.ButtonDetach)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.IconUri, view => view.SvgImage.Source)
                            .DisposeWith(disposable);

                        // Keeps DataContext equal to ViewModel, so ordinary WPF bindings in the
                        // control resolve against it too.
                        this.WhenAnyValue(x => x.ViewModel)
                            .BindTo(this, x => x.DataContext)
                            .DisposeWith(disposable);
                    });
        }
    }
}
