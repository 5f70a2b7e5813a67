/*
 * Shows the call list in a data grid and asks the view model for more entries when the user
 * scrolls close to the bottom.
 */
using System;
using System.Collections;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Utils.Extensions;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

public partial class QueueCallsListTabView : ReactiveUserControl<QueueCallsListTabViewModel>
{
    public QueueCallsListTabView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Each scroll event becomes a bool saying whether the thumb is within the threshold of
            // 150 from the bottom. DistinctUntilChanged and Where pass only the change from false
            // to true. Throttle then waits for 250 ms with no new change before CommandLoadEntries
            // runs. Example: the user reaches the bottom, scrolls up, and is back within 100 ms,
            // which produces a single load. After new rows arrive, the thumb moves up again, and
            // that re-arms the next change to true.
            DataGridCallList.GetVisualDescendent<ScrollViewer>().Events()
                .ScrollChanged
                .Select(e => e.IsThumbAtBottom(DataGridCallList, 150))
                .DistinctUntilChanged()
                .Where(isThumbAtBottom => isThumbAtBottom)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.CommandLoadEntries)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.CallListEntries,
                    view => view.DataGridCallList.ItemsSource)
                .DisposeWith(disposable);
        });
    }
}
