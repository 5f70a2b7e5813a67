/*
 * Binds the voice list filter panel to its view model each time the view is activated. Group
 * options are pushed one way into the group combo box, while the expander state and the folder,
 * time and group selections are bound both ways. Every binding is disposed with the activation
 * scope, so deactivating the view stops all of them.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.VoiceList;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Windows;
using Binding = CYTEREN.UI.Various.Binding;

namespace CYTEREN.UI.Views.Widgets.VoiceList
{
    /// <summary>
    /// Interaction logic for VoiceListFilterView.xaml
    /// </summary>
    public partial class VoiceListFilterView
    {
        public VoiceListFilterView()
        {
            InitializeComponent();

            // Bindings are created per activation and torn down on deactivation, so a view reused
            // later binds afresh to whatever ViewModel it then holds.
            this.WhenActivated(disposable =>
            {
                // bind group filter
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.GroupFilters,
                    view => view.ComboBoxGroups.ItemsSource)
                    .DisposeWith(disposable);

                // bind expander
                this.Bind(ViewModel,
                    viewModel => viewModel.IsExpanded,
                    view => view.ExpanderFilter.IsExpanded)
                    .DisposeWith(disposable);

                // bind lists selections
                this.Bind(ViewModel,
                    viewModel => viewModel.SelectedFolder,
                    view => view.ListBoxFolder.SelectedItem)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                    viewModel => viewModel.SelectedTimeFilter,
                    view => view.ComboBoxTime.SelectedItem)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                    viewModel => viewModel.SelectedGroupFilter,
                    view => view.ComboBoxGroups.SelectedItem)
                    .DisposeWith(disposable);

                // update view model view-bindings when viewmodel is not null
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
