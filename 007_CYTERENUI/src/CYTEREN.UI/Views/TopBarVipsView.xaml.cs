/*
 * Code-behind for the VIP top bar. On activation, the empty-state button and the regular button
 * are both bound to the one command that opens the VIP editing dialog, and the view model is
 * copied into DataContext.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Wpf;
using CYTEREN.UI.ViewModels;

namespace CYTEREN.UI.Views;
public partial class TopBarVipsView : ReactiveUserControl<TopBarVipsViewModel>
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="TopBarVipsView"/> class.
	/// </summary>
	public TopBarVipsView()
	{
		InitializeComponent();
		this.WhenActivated(BindOnActivation);
	}

	/// <summary>
	/// Runs on each activation and adds every binding to the given disposable, so deactivation
	/// releases them all.
	/// </summary>
	private void BindOnActivation(System.Reactive.Disposables.CompositeDisposable disposable)
	{
		this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenEditVipsDialog, view => view.ButtonEmptyStateOpenEditVipsDialog).DisposeWith(disposable);
		this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenEditVipsDialog, view => view.ButtonOpenEditVipsDialog).DisposeWith(disposable);
		this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposable);
	}

	#endregion
}
