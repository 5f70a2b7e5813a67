/*
 * Shows one tab card on the settings overview page: an SVG icon, a title and a description, each
 * read from the view model. The bindings exist only while the control is activated and are
 * released when it deactivates.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Overview.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Overview.Controls
{
    public partial class SettingsOverviewTabView : ReactiveUserControl<SettingsOverviewTabViewModel>
    {
        public SettingsOverviewTabView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // ImageUri is passed directly to the SVG control's Source.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.ImageUri,
                    view => view.SvgImageIcon.Source)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    viewModel => viewModel.Title,
                    view => view.TextBlockTitle.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    viewModel => viewModel.Description,
                    view => view.TextBlockDescription.Text)
                    .DisposeWith(disposable);
            });
        }
    }
}
