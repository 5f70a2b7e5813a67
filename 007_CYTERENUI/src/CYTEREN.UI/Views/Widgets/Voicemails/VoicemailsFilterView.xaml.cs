/*
 * Connects the voicemail filter control to its view model while the control is active. The lists
 * of active filters and group choices flow one way into their item controls. The folder, time,
 * group and sort selections are bound both ways. Every binding is disposed when the control
 * deactivates.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Voicemails;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.Voicemails
{
    /// <summary>
    /// Interaction logic for VoicemailsFilterView.xaml
    /// </summary>
    public partial class VoicemailsFilterView : ReactiveUserControl<VoicemailsFilterViewModel>
    {
        public VoicemailsFilterView()
        {
            InitializeComponent();

            //Bindigs
            this.WhenActivated(disposable =>
            {
                //Bindings für Daten
                this.OneWayBind(ViewModel,
                    vm => vm.ActiveFilterViewModels,
                    v => v.ItemsControlActiveFilters.ItemsSource).DisposeWith(disposable);
                // The group combo box gets its items here and also has its SelectedItem bound both
                // ways below, so the choices and the selection live on one control.
                this.OneWayBind(ViewModel,
                    vm => vm.GroupFilters,
                    v => v.ComboBoxGroups.ItemsSource).DisposeWith(disposable);

                // These two-way bindings write a selection made in the UI back to the view model.
                // A value set in the view model selects the matching entry.
                this.Bind(ViewModel,
                    vm => vm.SelectedFolder,
                    v => v.ComboBoxFolder.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel,
                    vm => vm.SelectedTimeFilter,
                    v => v.ComboBoxTime.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel,
                    vm => vm.SelectedGroupFilter,
                    v => v.ComboBoxGroups.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel,
                    vm => vm.SelectedSorting,
                    v => v.ComboBoxSort.SelectedItem).DisposeWith(disposable);

                //DataContext an ViewModel binden, damit Binding in XAML statt x.ViewModel.Property dann nur x.Property geschrieben werden muss
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposable);
            });
        }
    }
}
