/*
 * Wires the address book grid and its context menu to the view model after activation, with the
 * disposable subscriptions disposed on deactivation. Grid selection feeds SelectedContact, header
 * clicks become SortBy values for the filter view model, and scrolling near the bottom triggers
 * loading more entries. Menu items and double clicks run contact commands with data taken from
 * SelectedContact, and DataContext follows the view model for XAML bindings.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.Helper.Properties;
using CYTEREN.UI.ViewModels.Widgets.AddressBook;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views.Widgets.AddressBook;

public partial class AddressBookView : ReactiveUserControl<AddressBookViewModel>
{
    #region Fields

    /// <summary>
    /// Last sort produced by SortBy(DataGridSortingEventArgs); a repeated click on the same column
    /// is recognised by comparing against its Property.
    /// </summary>
    private SortBy _lastSortBy;

    #endregion Fields

    #region Constructors

    public AddressBookView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Each selection change pushes the first newly added item, or null when nothing was
            // added, into SelectedContact.
            this.DataGridAddressBookEntrySummaries.Events()
                .SelectionChanged.Select(this.GetSelectedObject)
                .BindTo(this, x => x.ViewModel.SelectedContact)
                .DisposeWith(disposable);

            // Header clicks never sort the grid itself; the computed SortBy goes to the filter
            // view model instead.
            this.DataGridAddressBookEntrySummaries.Events()
                .Sorting.Select(this.SortBy)
                .BindTo(this, x => x.ViewModel.FilterViewModel.SortBy)
                .DisposeWith(disposable);

            var scrollViewer = this.DataGridAddressBookEntrySummaries.GetVisualDescendent<ScrollViewer>();

            // DistinctUntilChanged with Where lets through only the moment the thumb reaches the
            // bottom zone, and Throttle waits 250 ms without a new arrival before the load command
            // runs, so staying at the bottom loads once.
            scrollViewer.Events()
                .ScrollChanged
                .Select(e => e.IsThumbAtBottom(null, 150))
                .DistinctUntilChanged()
                .Where(isThumbAtBottom => isThumbAtBottom)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .Select(_ => Unit.Default)
                .InvokeCommand(
                    this,
                    x => x.ViewModel.LoadAddressBookEntriesCommand)
                .DisposeWith(disposable);

            this.BindCommand(
                    this.ViewModel,
                    viewModel => viewModel.CreateContactCommand,
                    view => view.ButtonCreateAddressBookEntry)
                .DisposeWith(disposable);

            // the contact card opens on a double click and from the context menu
            this.DataGridAddressBookEntrySummaries.Events()
                .MouseDoubleClick
                .Select(_ => this.ViewModel.SelectedContact)
                .WhereNotNull()
                .InvokeCommand(this, x => x.ViewModel.ShowContactCommand)
                .DisposeWith(disposable);

            this.BindCommand(
                    this.ViewModel,
                    viewModel => viewModel.ShowContactCommand,
                    view => view.MenuItemShowContact,
                    viewModel => viewModel.SelectedContact)
                .DisposeWith(disposable);

            this.BindCommand(
                    this.ViewModel,
                    viewModel => viewModel.EditContactCommand,
                    view => view.MenuItemEditContact,
                    viewModel => viewModel.SelectedContact)
                .DisposeWith(disposable);

            // Delete gets only the selected contact's Id and place-call its DefaultPhoneNumber,
            // while show and edit get the whole contact.
            this.BindCommand(
                    this.ViewModel,
                    viewModel => viewModel.DeleteContactCommand,
                    view => view.MenuItemDeleteContact,
                    viewModel => viewModel.SelectedContact.Id)
                .DisposeWith(disposable);

            this.BindCommand(
                    this.ViewModel,
                    viewModel => viewModel.PlaceCallCommand,
                    view => view.MenuItemPlaceCall,
                    viewModel => viewModel.SelectedContact.DefaultPhoneNumber)
                .DisposeWith(disposable);

            this.OneWayBind(
                    this.ViewModel,
                    viewModel => viewModel.FilterViewModel,
                    view => view.ContentControlFilter.ViewModel)
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Only the first added item is used, so a selection that adds several rows binds just one
    /// contact.
    /// </summary>
    private object GetSelectedObject(SelectionChangedEventArgs e) =>
        e.AddedItems.Count > 0 ? e.AddedItems[0] : null;

    private SortBy SortBy(DataGridSortingEventArgs e)
    {
        // Marking the event handled stops the DataGrid's built-in sort; only the header arrow is
        // set here.
        e.Handled = true;

        var column = e.Column;
        var sortByProperty = PropertySortBy.GetProperty(column);

        // Example: after an ascending sort on one column, clicking it again gives descending and a
        // third click ascending; clicking another column starts ascending.
        if (Equals(this._lastSortBy.Property, sortByProperty))
        {
            column.SortDirection = this._lastSortBy.IsAscending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
        }
        else
        {
            column.SortDirection = ListSortDirection.Ascending;
        }

        var isAscending = column.SortDirection is ListSortDirection.Ascending;

        this._lastSortBy = new SortBy(sortByProperty, isAscending);

        return this._lastSortBy;
    }

    #endregion Methods
}
