/*
 * Shows the queued calls in a data grid ordered by their Position, and re-sorts them live when a
 * call's Position changes.
 */
using System.Collections;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

public partial class QueueCallsQueueTabView : ReactiveUserControl<QueueCallsQueueTabViewModel>
{
    public QueueCallsQueueTabView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.QueueCallProxies,
                    view => view.DataGridQueue.ItemsSource)
                .DisposeWith(disposable);

            // This reads the view of whatever ItemsSource the binding above has already set. If
            // that view is null, the method returns early, so no sorting is set up and the
            // DataContext binding below is also skipped.
            var callView = CollectionViewSource.GetDefaultView(DataGridQueue.ItemsSource);
            if (callView == null) return;

            callView.SortDescriptions.Clear();
            // Sorts by Position, lowest first. The order holds only when the items are added or
            // the view is refreshed.
            callView.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));

            // Live shaping re-sorts a row as soon as its Position property changes. For example,
            // calls at 2 and 3 swap places without a refresh.
            if (callView is ICollectionViewLiveShaping liveShaping)
            {
                liveShaping.LiveSortingProperties.Clear();
                liveShaping.LiveSortingProperties.Add("Position");
                liveShaping.IsLiveSorting = true;
            }

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
