/*
 * Hosts the audio record grid and turns its events into view model updates: header clicks become a
 * sort direction on the filter view model, scrolling to the bottom runs the load command for more
 * entries, and newly selected rows become the selected entry. The grid does not sort its own items
 * and only shows the direction arrow. Mouse handlers on cells, rows and play buttons select rows
 * through row helpers instead of the grid's default click handling.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Widgets.AudioRecords;
using CYTEREN.UI.ViewModels.Widgets.AudioRecords.Controls;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views.Widgets.AudioRecords;

public partial class AudioRecordsView : ReactiveUserControl<AudioRecordsViewModel>
{
    /// <summary>
    /// One toggle is shared by all columns, so each header click flips the direction, whichever
    /// column was clicked.
    /// </summary>
    private bool _isDataGridSortedAscending;
    private DataGridColumn? _sortedDataGridColumn;

    public AudioRecordsView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            DataGridAudioRecords.Events().Sorting
                .Select(IsAscending)
                .BindTo(this, x => x.ViewModel!.FilterViewModel.SelectedSorting)
                .DisposeWith(disposable);

            // DistinctUntilChanged and the filter let through only the change onto the bottom, and
            // the 250 ms throttle on the task pool turns bursts of such changes into one load
            // command.
            DataGridAudioRecords.GetVisualDescendent<ScrollViewer>()
                .Events().ScrollChanged
                .Select(e => e.IsThumbAtBottom())
                .DistinctUntilChanged()
                .Where(isThumbAtBottom => isThumbAtBottom)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .Select(_ => System.Reactive.Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.CommandLoadEntries)
                .DisposeWith(disposable);

            DataGridAudioRecords
                .Events().SelectionChanged
                .Select(x => x.AddedItems.FirstOrDefault<AudioRecordViewModel>())
                .WhereNotNull()
                .BindTo(ViewModel, x => x.SelectedEntryViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FilterViewModel, view => view.ContentControlFilter.ViewModel)
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    private ListSort IsAscending(DataGridSortingEventArgs e)
    {
        // Marking the event handled stops the grid from sorting its own items, so the order comes
        // from the bound sort value.
        e.Handled = true;

        _sortedDataGridColumn = e.Column;

        _isDataGridSortedAscending = !_isDataGridSortedAscending;
        _sortedDataGridColumn.SortDirection = _isDataGridSortedAscending ? ListSortDirection.Ascending :  ListSortDirection.Descending;

        return _isDataGridSortedAscending ? ListSort.Ascending : ListSort.Descending;
    }

    private void OnCellMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGridCell dataGridCell)
        {
            return;
        }

        var dataGridRow = dataGridCell.GetVisualAncestor<DataGridRow>();
        dataGridRow?.SelectOrDeselectRow();

        // Marking the event handled keeps the grid from applying its own click selection over the
        // toggle.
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

    private void OnPlayButtonClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }

        var dataGridRow = button.GetVisualAncestor<DataGridRow>();
        if (dataGridRow is null)
        {
            return;
        }

        dataGridRow.SelectOrDeselectRow(true);
    }
}
