/*
 * Displays six queue statistics read-only by binding each view-model property one-way to its own
 * named text block, with no other logic.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

public partial class QueueStatisticsView : ReactiveUserControl<QueueStatisticsViewModel>
{
	public QueueStatisticsView()
	{
		InitializeComponent();
		// Each binding is disposed when the view deactivates, so a reused or removed control stops
		// following the old view model.
		this.WhenActivated(disposable =>
		{
			this.OneWayBind(ViewModel, viewModel => viewModel.CallersInQueue, view => view.TextBlockCallersInQueue.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.FreeAgents, view => view.TextBlockFreeAgents.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.MissedCalls, view => view.TextBlockMissedCalls.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.UnansweredCalls, view => view.TextBlockUnansweredCalls.Text)
				.DisposeWith(disposable);

			// No formatting selector is given, so any non-string value, such as this waiting time,
			// is turned into text by ReactiveUI's registered binding converters.
			this.OneWayBind(ViewModel, viewModel => viewModel.AverageWaitingTime, view => view.TextBlockAverageWaitingTime.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.TotalCalls, view => view.TextBlockTotalCalls.Text)
				.DisposeWith(disposable);
		});
	}
}
