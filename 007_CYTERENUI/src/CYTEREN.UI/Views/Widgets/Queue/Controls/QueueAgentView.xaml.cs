/*
 * Shows one queue agent: once the view is activated, the agent's status field view model and its
 * associated queue call view model are pushed into two content controls. The view model itself is
 * also copied into DataContext. All three bindings end on deactivation.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

/// <summary>
///     Interaction logic for <see cref="QueueAgentView" />.
/// </summary>
public partial class QueueAgentView : ReactiveUserControl<QueueAgentViewModel>
{
    /// <summary>
    ///     Initializes a new instance of <see cref="QueueAgentView"/> class.
    /// </summary>
    public QueueAgentView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // The status field view model goes to DataContext, not ViewModel, so that control
            // resolves it through ordinary data binding.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueAgentEntityStatusFieldViewModel, view => view.ContentControlEntityStatusFieldViewModel.DataContext)
                .DisposeWith(disposable);

            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueCallViewModel, view => view.ContentControlAssociatedQueueCall.ViewModel)
                .DisposeWith(disposable);

            // Keeps DataContext in step with each new ViewModel, so DataContext-based bindings
            // follow a swapped view model.
            _ = this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
