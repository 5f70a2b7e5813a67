/*
 * Connects a phones widget view to its view model for as long as the view is active, so the button
 * opens the redirect settings dialog through the view model's command.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.FmcPhones;

namespace CYTEREN.UI.Views.Widgets.FmcPhones
{
    public partial class FmcPhonesView
    {
        public FmcPhonesView()
        {
            InitializeComponent();

            // Everything registered here is disposed when the view deactivates, so no binding
            // outlives the visible view.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandOpenRedirectSettingsDialog,
                        view => view.ButtonChangeRedirectSettings)
                    .DisposeWith(disposable);

                // Copying ViewModel into DataContext lets bindings written in the markup resolve
                // against the same view model.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
