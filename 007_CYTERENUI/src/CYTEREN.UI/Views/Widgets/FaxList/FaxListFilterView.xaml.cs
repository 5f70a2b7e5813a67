/*
 * Wires the fax list filter control to its view model each time the control is activated. The
 * active filters and the group choices flow one way into the controls, while the folder, time and
 * group selections bind both ways. The view model is also copied into DataContext. Every binding
 * is disposed with the activation scope, so it is removed on deactivation and rebuilt on the next
 * activation.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.UI.ViewModels.Widgets.FaxList;

namespace CYTEREN.UI.Views.Widgets.FaxList
{
    /// <summary>
    /// Interaction logic for FaxListFilterView.xaml
    /// </summary>
    public partial class FaxListFilterView : ReactiveUserControl<FaxListFilterViewModel>
    {
        public FaxListFilterView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // One-way only: the items control shows the active filters but never writes
                // changes back to the view model.
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.ActiveFilterViewModels,
                        view => view.ItemsControlActiveFilters.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.GroupFilters,
                        view => view.ComboBoxGroups.ItemsSource)
                    .DisposeWith(disposable);

                // Two-way: picking a folder sets SelectedFolder, and setting SelectedFolder in
                // code moves the combo box selection.
                this.Bind(this.ViewModel,
                        viewModel => viewModel.SelectedFolder,
                        view => view.ComboBoxFolder.SelectedItem)
                    .DisposeWith(disposable);

                this.Bind(this.ViewModel,
                        viewModel => viewModel.SelectedTimeFilter,
                        view => view.ComboBoxTime.SelectedItem)
                    .DisposeWith(disposable);
                
                // The group combo box gets its items from GroupFilters and its selection from
                // SelectedGroupFilter, two separate view model properties.
                this.Bind(this.ViewModel,
                        viewModel => viewModel.SelectedGroupFilter,
                        view => view.ComboBoxGroups.SelectedItem)
                    .DisposeWith(disposable);

                // Re-runs whenever ViewModel changes, so plain XAML bindings resolve against the
                // current view model.
                this
                    .WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
