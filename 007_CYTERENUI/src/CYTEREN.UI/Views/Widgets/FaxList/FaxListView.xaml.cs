/*
 * Drives a fax DataGrid: column-header sort clicks are taken over by the view, which flips the
 * direction itself and writes it to the filter view model's SelectedSorting. Reaching the bottom
 * of the grid's scroll area loads more entries. It also binds the filter sub-view to the filter
 * view model and sets the DataContext. Sort state is held in two fields that only IsAscending
 * changes.
 */
using ReactiveUI;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Widgets.FaxList;
using CYTEREN.Utils.Extensions;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.FaxList;

/// <summary>
/// Interaction logic for FaxListView.xaml
/// </summary>
public partial class FaxListView : ReactiveUserControl<FaxListViewModel>
{
    /// <summary>
    /// Shared by every column and starting false, so the direction alternates with each click even
    /// when the clicked column changes.
    /// </summary>
    private bool _isDataGridSortedAscending;
    private DataGridColumn _sortedDataGridColumn;

    public FaxListView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Each Sorting event passes through IsAscending, which cancels the grid's own sort,
            // and the returned direction is pushed into SelectedSorting.
            DataGridFax
                .Events()
                .Sorting
                .Select(IsAscending)
                .BindTo(this, x => x.ViewModel.FilterViewModel.SelectedSorting)
                .DisposeWith(disposable);

            // DistinctUntilChanged and the Where filter pass only the change from not-at-bottom to
            // at-bottom. The 250 ms throttle forwards only the last such change in a burst, and
            // only then does LoadEntriesCommand run.
            VisualTreeExtensions
                .GetVisualDescendent<ScrollViewer>(DataGridFax)
                .Events()
                .ScrollChanged
                .Select(e => CYTEREN.UI.Helper.Extensions.EventExtensions.IsThumbAtBottom(e, null, 150))
                .DistinctUntilChanged()
                .Where(isThumbAtBottom => isThumbAtBottom)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.LoadEntriesCommand)
                .DisposeWith(disposable);

            this
                .OneWayBind(
                    ViewModel,
                    viewModel => viewModel.FilterViewModel,
                    view => view.ContentControlFilter.ViewModel)
                .DisposeWith(disposable);

            this
                .WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    /// <summary>
    /// Setting Handled stops the DataGrid from sorting rows itself and leaves only the header arrow
    /// updated. For example, the first click gives Ascending and a second click on any column gives
    /// Descending.
    /// </summary>
    private ListSort IsAscending(DataGridSortingEventArgs e)
    {
        e.Handled = true;
        _sortedDataGridColumn = e.Column;
        _isDataGridSortedAscending = !_isDataGridSortedAscending;
        _sortedDataGridColumn.SortDirection = _isDataGridSortedAscending
            ? ListSortDirection.Ascending
            : ListSortDirection.Descending;

        return _isDataGridSortedAscending ? ListSort.Ascending : ListSort.Descending;
    }
}
