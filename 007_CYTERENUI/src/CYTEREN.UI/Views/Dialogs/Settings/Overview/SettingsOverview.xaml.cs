/*
 * Shows the settings overview page as a list of tab cards, taking the items from the view model's
 * SettingsOverviewTabs. It also copies the view model into DataContext, so plain XAML bindings in
 * the markup resolve against the same object.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Overview;

namespace CYTEREN.UI.Views.Dialogs.Settings.Overview
{
    public partial class SettingsOverview : ReactiveUserControl<SettingsOverviewViewModel>
    {
        public SettingsOverview()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.SettingsOverviewTabs,
                    view => view.ItemsControlOverviewTabs.ItemsSource)
                    .DisposeWith(disposable);

#pragma warning disable CS0618
                // BindTo raises an obsolete-member warning here, which is why it is suppressed.
                // DataContext follows each ViewModel replacement while the view is active.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
#pragma warning restore CS0618
            });
        }
    }
}
