/*
 * Code-behind for the voice list grid. It sends sort direction, newly selected entries and
 * scroll-to-bottom paging requests to the view model through reactive bindings that live only
 * while the view is active. Mouse handlers replace the grid's default click selection with row
 * toggling.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.Utils.Extensions;
using CYTEREN.UI.ViewModels.Widgets.VoiceList;
using CYTEREN.UI.ViewModels.Widgets.VoiceList.Controls;

namespace CYTEREN.UI.Views.Widgets.VoiceList;

/// <summary>
///     Interaction logic for VoiceListView.xaml
/// </summary>
public partial class VoiceListView : ReactiveUserControl<VoiceListViewModel>
{
    /// <summary>
    /// One flag is shared by all columns and flipped on every sort click, so the first click on any
    /// column sorts ascending.
    /// </summary>
    private bool _isDataGridSortedAscending;
    private DataGridColumn? _sortedDataGridColumn;

    public VoiceListView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // The grid's own sort is suppressed in IsAscending, and only the direction reaches the
            // filter view model.
            DataGridVoicemailMonitor.Events()
                .Sorting
                .Select(IsAscending)
                .BindTo(this, x => x.ViewModel.FilterViewModel.IsAscending)
                .DisposeWith(disposable);

            // Paging: once scrolling has been quiet for 250 ms, LoadEntriesCommand runs if
            // IsThumbAtBottom passes with 150 as its threshold. The ScrollViewer is looked up
            // once, at activation.
            DataGridVoicemailMonitor.FindVisualChild<ScrollViewer>()
                .Events()
                .ScrollChanged
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Where(e => e.IsThumbAtBottom(150))
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.LoadEntriesCommand)
                .DisposeWith(disposable);

            // Only newly added items are forwarded, and null results are dropped, so deselecting
            // keeps the last selected entry in the view model.
            DataGridVoicemailMonitor.Events()
                .SelectionChanged
                .Select(x => x.AddedItems.FirstOrDefault<VoiceListEntryViewModel>())
                .WhereNotNull()
                .BindTo(ViewModel, x => x.SelectedVoiceListEntryViewModel)
                .DisposeWith(disposable);

            this
                .OneWayBind(ViewModel, viewModel => viewModel.FilterViewModel, view => view.ContentControlFilter.ViewModel)
                .DisposeWith(disposable);

            this
                .WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    /// <summary>
    /// Example: ascending on column A, then a click on column B gives descending, because the flag
    /// is not reset per column.
    /// </summary>
    private bool IsAscending(DataGridSortingEventArgs e)
    {
        // Stops DataGrid from sorting its own items.
        e.Handled = true;
        _sortedDataGridColumn = e.Column;
        _isDataGridSortedAscending = !_isDataGridSortedAscending;
        _sortedDataGridColumn.SortDirection = _isDataGridSortedAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;

        return _isDataGridSortedAscending;
    }

    #region DataGrid Handling

    /// <summary>
    /// Marking the event handled replaces the grid's default selection with SelectOrDeselectRow. A
    /// sender that is not a cell returns without marking it.
    /// </summary>
    private void OnCellMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGridCell dataGridCell)
        {
            return;
        }

        var dataGridRow = dataGridCell.GetDataGridRow();
        if (dataGridRow != null)
        {
            dataGridRow.SelectOrDeselectRow();
        }

        e.Handled = true;
    }

    private void OnRowMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGridRow dataGridRow)
        {
            return;
        }

        dataGridRow.SetFocus();
    }

    /// <summary>
    /// Uses the same toggle as a cell click, but passes true.
    /// </summary>
    private void OnPlayButtonClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }

        var dataGridRow = button.GetDataGridRow();
        if (dataGridRow == null)
        {
            return;
        }

        dataGridRow.SelectOrDeselectRow(true);
    }

    #endregion
}
