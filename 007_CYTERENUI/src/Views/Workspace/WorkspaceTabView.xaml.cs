using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Workspaces;

namespace CYTEREN.UI.Views.Workspace;

/// <summary>
/// A workspace's tab in the main view: its icon and title.
/// </summary>
public partial class WorkspaceTabView : ReactiveUserControl<WorkspaceViewModel>
{
    public WorkspaceTabView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Icon, view => view.ImageIcon.UriSource).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.WorkspaceProxy.Title, view => view.TextBlockTitle.Text).DisposeWith(disposable);
        });
    }
}
