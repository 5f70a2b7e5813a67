/*
 * Shows a view model's Modules collection as the items of ItemsControlModules, and also sets the
 * view model as the DataContext, for as long as the view is active.
 */
using System.Reactive.Disposables;
using CYTEREN.UI.ViewModels.Widgets.Modules;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Modules;

public partial class ModulesView
{
    public ModulesView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Modules, view => view.ItemsControlModules.ItemsSource)
                .DisposeWith(disposable);

            // Copying the view model into DataContext lets XAML binding expressions, such as those
            // in item templates, resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
