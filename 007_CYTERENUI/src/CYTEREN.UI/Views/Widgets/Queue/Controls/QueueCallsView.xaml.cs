/*
 * Fills the tab control with the tabs from the view model's QueueCallsChoices while the view is
 * active, and disposes that binding on deactivation.
 */
using System.Collections;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

public partial class QueueCallsView : ReactiveUserControl<QueueCallsViewModel>
{
    public QueueCallsView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.QueueCallsChoices,
                    view => view.TabControlCalls.ItemsSource)
                .DisposeWith(disposable);
        });
    }
}
