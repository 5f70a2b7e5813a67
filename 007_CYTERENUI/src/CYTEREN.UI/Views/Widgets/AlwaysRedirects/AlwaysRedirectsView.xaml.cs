/*
 * Shows the list of redirections and a button that runs the view model's command for the redirect
 * settings dialog. The view model's Redirections collection becomes the items control's source.
 * Each binding exists only while the view is active.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.AlwaysRedirects;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.AlwaysRedirects
{
    public partial class AlwaysRedirectsView : ReactiveUserControl<AlwaysRedirectsViewModel>
    {
        public AlwaysRedirectsView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenRedirectSettingsDialog, view => view.ButtonChangeRedirectSettings)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Redirections, view => view.ItemsControlRedirections.ItemsSource)
                    .DisposeWith(disposable);

                // Item templates declared in XAML resolve their bindings through this DataContext,
                // which tracks ViewModel.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
