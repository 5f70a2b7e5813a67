/*
 * Ties the call-list filter controls to the view model only while the view is active. The active
 * filters and the group choices flow one way into the controls. The search text and the folder,
 * time, group and sort selections bind both ways. Each binding goes into the activation
 * disposable, so deactivation detaches all of them.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.CallList;

namespace CYTEREN.UI.Views.Widgets.CallList;

/// <summary>
/// The filter of the call list: search term, folder, time, group and order.
/// </summary>
public partial class CallListFilterView : ReactiveUserControl<CallListFilterViewModel>
{
    public CallListFilterView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.ActiveFilterViewModels, view => view.ItemsControlActiveFilters.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.GroupFilters, view => view.ComboBoxGroups.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedFolder, view => view.ComboBoxFolder.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedTimeFilter, view => view.ComboBoxTime.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedGroupFilter, view => view.ComboBoxGroups.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedSorting, view => view.ComboBoxSort.SelectedItem)
                .DisposeWith(disposable);

            // DataContext also follows ViewModel, so any plain XAML bindings in this view resolve
            // against the same view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
