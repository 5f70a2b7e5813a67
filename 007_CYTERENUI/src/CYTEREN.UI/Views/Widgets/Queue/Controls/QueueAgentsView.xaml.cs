using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

/// <summary>
///     Interaction logic for <see cref="QueueAgentsView" />.
/// </summary>
public partial class QueueAgentsView : ReactiveUserControl<QueueAgentsViewModel>
{
    /// <summary>
    ///     Initializes a new instance of <see cref="QueueAgentsView"/> class.
    /// </summary>
    public QueueAgentsView()
    {
        this.InitializeComponent();

        // The ItemsSource binding lives only while the view is active and is torn down on
        // deactivation.
        this.WhenActivated(disposable =>
        {
            // The control shows whatever collection the view model holds, so the collection must
            // be set before items appear.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueAgentViewModels, view => view.ItemsControlQueueAgents.ItemsSource)
                .DisposeWith(disposable);
        });
    }
}
