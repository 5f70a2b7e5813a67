using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace.Filter;

namespace CYTEREN.UI.ViewModels.Widgets.Base
{
    /// <summary>
    /// Stellt ein Viewmodel bereit um den Inhalt anzupassen
    /// </summary>
    public abstract class ContentFilterViewModel : CYTEREN.UI.Models.DisposableReactiveObject
    {
        /// <summary>
        /// UpdateOrRemoveFilter keeps at most one entry per FilterType here, since lookups take the
        /// first match by type.
        /// </summary>
        public ObservableCollection<ActiveFilterViewModel> ActiveFilterViewModels { get; } =
            new ObservableCollection<ActiveFilterViewModel>();

        /// <summary>
        /// Gibt den aktuelle workspace frame inhalt filter zurück
        /// </summary>
        /// <value>Aktuelle workspace frame inhalt filter</value>
        public abstract WorkspaceFrameContentFilter WorkspaceFrameContentFilter { get; }

        /// <summary>
        /// Setzt den Active-Filter zurück
        /// </summary>
        /// <param name="activeFilterViewModel">Active-Filter Viewmodel das zurückzusetzen ist</param>
        protected virtual void ResetActiveFilter(ActiveFilterViewModel activeFilterViewModel)
        {
            // This runs on the main thread for each removal request from a filter created by
            // UpdateOrRemoveFilter.
            ActiveFilterViewModels.Remove(activeFilterViewModel);
        }

        /// <summary>
        /// Entfernt oder Aktualisiert den Inhalt vom ActiveFilter
        /// </summary>
        /// <param name="type">Der FilterType nach den gesucht oder aktualisiert werden soll</param>
        /// <param name="text">Text welcher hinzugefügt werden soll. Null oder Empty um den ActiveFilter zu löschen</param>
        protected void UpdateOrRemoveFilter(FilterType type, string text)
        {
            //local function: neuen Filter erstellen
            ActiveFilterViewModel CreateFilterViewModel(string localText, FilterType localType)
            {
                var activeFilterViewModel = new ActiveFilterViewModel(localText, localType);
                SubscribeRemoveFilterRequested(activeFilterViewModel);
                return activeFilterViewModel;
            }

            //gesuchten Filter aufm UI finden
            var existingFilterViewModel = ActiveFilterViewModels.FirstOrDefault(f => f.FilterType == type);

            //wenn text leer dann Filter löschen
            if (string.IsNullOrEmpty(text))
            {
                // Null or empty text with no matching filter leaves the collection unchanged.
                if (existingFilterViewModel != null)
                {
                    // Removing before disposing means the collection never holds a disposed view
                    // model.
                    ActiveFilterViewModels.Remove(existingFilterViewModel);
                    existingFilterViewModel.Dispose();
                }
            }
            //filter nicht gefunden => neu erstellen
            else if (existingFilterViewModel == null)
            {
                ActiveFilterViewModels.Add(CreateFilterViewModel(text, type));
            }
            //filter text ist anderst => ersetzen mit neuem viewmodel
            else if (existingFilterViewModel.Text != text)
            {
                // Replacing at the same index keeps the filter's position in the list. Disposing
                // the old instance afterwards completes its subject and ends its removal
                // subscription.
                var index = ActiveFilterViewModels.IndexOf(existingFilterViewModel);
                ActiveFilterViewModels[index] = CreateFilterViewModel(text, type);
                existingFilterViewModel.Dispose();
            }
            //filter ist gleich wie im viewmodel => nichts machen
        }
        
        private void SubscribeRemoveFilterRequested(ActiveFilterViewModel activeFilterViewModel)
        {
            // ResetActiveFilter changes a collection bound to the UI, so requests are moved to the
            // main thread. The subscription is not stored; it ends when the filter's subject
            // completes on Dispose.
            activeFilterViewModel.RemoveFilterRequested
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ResetActiveFilter);
        }
    }
}
