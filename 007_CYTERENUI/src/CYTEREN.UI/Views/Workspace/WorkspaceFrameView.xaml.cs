/*
 * Code-behind for a workspace frame. While activated, it passes the view model's Content to the
 * hosted ContentControl as that control's view model, so the frame displays whatever Content
 * currently holds.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Wpf;
using CYTEREN.UI.ViewModels.Workspaces;

namespace CYTEREN.UI.Views.Workspace;

public partial class WorkspaceFrameView : ReactiveUserControl<WorkspaceFrameViewModel>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceFrameView"/> class.
    /// </summary>
    public WorkspaceFrameView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Content, view => view.ContentControl.ViewModel).DisposeWith(disposable);
        });
    }

    #endregion
}
