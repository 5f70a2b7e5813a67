/*
 * While the control is active, ties the filter view model's active filters, sorting and time
 * filter to the list and the two combo boxes, with sorting and time bound both ways; every binding
 * is disposed on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Widgets.AudioRecords;

namespace CYTEREN.UI.Views.Widgets.AudioRecords;

public partial class AudioRecordsFilterView : ReactiveUserControl<AudioRecordsFilterViewModel>
{
    public AudioRecordsFilterView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.ActiveFilterViewModels, view => view.ItemsControlActiveFilters.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedSorting, view => view.ComboBoxSort.SelectedItem)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedTimeFilter, view => view.ComboBoxTime.SelectedItem)
                .DisposeWith(disposable);

            // Setting DataContext to each new ViewModel lets bindings declared in markup resolve
            // against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
