/*
 * Binds the add-own-workspace button to the view model's create command and shows its templates in
 * the template list, only while the view is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels;

namespace CYTEREN.UI.Views;

public partial class CreateWorkspaceView : ReactiveUserControl<CreateWorkspaceViewModel>
{
	public CreateWorkspaceView()
	{
		InitializeComponent();
		// Each binding joins this activation's disposable, so deactivation removes it.
		this.WhenActivated(delegate(CompositeDisposable disposable)
		{
			this.BindCommand(ViewModel, viewModel => viewModel.CreateWorkspaceCommand, view => view.ButtonAddOwnWorkspace).DisposeWith(disposable);
			this.OneWayBind(ViewModel, viewModel => viewModel.WorkspaceTemplates, view => view.ItemsControlWorkspaceTemplates.ItemsSource).DisposeWith(disposable);
		});
	}
}
