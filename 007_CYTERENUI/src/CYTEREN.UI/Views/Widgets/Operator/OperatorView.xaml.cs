/*
 * Shows an operator's calls by binding three view-model properties to named XAML controls:
 * incoming and held call collections fill two item lists, and the connected call goes to one
 * content host.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Operator;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.Operator;

public partial class OperatorView : ReactiveUserControl<OperatorViewModel>
{
	public OperatorView()
	{
		InitializeComponent();
		// Bindings exist only while the view is active; disposing them on deactivation stops
		// updates to a detached view.
		this.WhenActivated(disposable =>
		{
			this.OneWayBind(ViewModel, viewModel => viewModel.IncomingCallsViewModels, view => view.ItemsControlIncomingCalls.ItemsSource)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.ConnectedCallViewModel, view => view.ContentControlActiveCall.ViewModel)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.HeldCallsViewModels, view => view.ItemsControlHeldCalls.ItemsSource)
				.DisposeWith(disposable);
		});
	}
}
