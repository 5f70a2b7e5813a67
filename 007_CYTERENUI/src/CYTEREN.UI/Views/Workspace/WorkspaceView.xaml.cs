/*
 * Binds the workspace grid's frames to the view model's WorkspaceFrames while the view is active,
 * disposing the one-way binding on deactivation.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Workspaces;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Windows;

namespace CYTEREN.UI.Views.Workspace
{
    /// <summary>
    /// Interaction logic for WorkspaceView.xaml
    /// </summary>
    public partial class WorkspaceView
    {
        public WorkspaceView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // bind workspace grid frames
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.WorkspaceFrames,
                    view => view.WorkspaceGrid.WorkspaceFrames)
                    .DisposeWith(disposable);
            });
        }
    }
}
