/*
 * Once activated, the redirects filter control shows the view model's active filters in an items
 * control and keeps the redirect-type combo box in step with the view model; the bindings are
 * released on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Redirects;

namespace CYTEREN.UI.Views.Widgets.Redirects;

public partial class RedirectsFilterView : ReactiveUserControl<RedirectsFilterViewModel>
{
    public RedirectsFilterView()
    {
        InitializeComponent();

        this.WhenActivated(disposable => {
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.ActiveFilterViewModels,
                    view => view.ItemsControlActiveFilters.ItemsSource)
                    .DisposeWith(disposable);

                // This is a two-way binding. Choosing an entry writes SelectedRedirectType, and a
                // change made in the view model reselects the matching combo box value.
                this.Bind(ViewModel,
                    viewModel => viewModel.SelectedRedirectType,
                    view => view.ComboBoxRedirectType.SelectedValue)
                    .DisposeWith(disposable);
            }
        );
    }
}
