/*
 * Shows and edits the display options: theme, culture, start minimized, minimize to tray and
 * topmost window. Each time the view activates, the fields are copied from
 * SettingsManager.Settings. IsChanged compares the edited copies with those stored values, and
 * SaveAsync writes them back before the base save runs. Edits live only in this view model until
 * SaveAsync is called, so reactivating without saving reloads the stored values and drops the
 * edits.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization.Controls
{
    public class SettingsPersonalizationDisplayViewModel : SettingsSectionViewModel
    {
        #region Properties

        public override SettingsSection SettingsSection => SettingsSection.PersonalizationDisplay;

        public Theme? SelectedTheme { get; set; }

        public CultureInfo SelectedCulture { get; set; }
        
        public bool StartMinimized { get; set; }
        
        public bool MinimizeToTrayIcon { get; set; }
        
        public bool ShowWindowTopmost { get; set; }

        #endregion

        #region Constructors

        public SettingsPersonalizationDisplayViewModel()
        {
            Anchor = new AnchorViewModel(LocalizationResource.CommonDisplay, ImageManager.GetImageUri("pen.svg", ImageCategory.Common));

            // WhenActivated runs on every activation, not once, so each opening of the section
            // starts from the currently stored settings. The disposable parameter is unused
            // because nothing is subscribed here.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                SelectedTheme = SettingsManager.Settings.Theme;
                SelectedCulture = SettingsManager.Settings.Culture;
                StartMinimized = SettingsManager.Settings.StartMinimized;
                MinimizeToTrayIcon = SettingsManager.Settings.MinimizeToTrayIcon;
                ShowWindowTopmost = SettingsManager.Settings.Topmost;
            });
        }

        #endregion

        #region Methods

        public override bool IsChanged()
        {
            // This is a lifted comparison of Theme? with the stored theme, so a null SelectedTheme
            // always counts as a change.
            if (SelectedTheme != SettingsManager.Settings.Theme) return true;
            // The static Equals accepts a null on either side and uses CultureInfo's own equality
            // override, so two equal cultures match even when they are different instances.
            if (!Equals(SelectedCulture, SettingsManager.Settings.Culture)) return true;
            if (StartMinimized != SettingsManager.Settings.StartMinimized) return true;
            if (MinimizeToTrayIcon != SettingsManager.Settings.MinimizeToTrayIcon) return true;
            if (ShowWindowTopmost != SettingsManager.Settings.Topmost) return true;

            // The base check runs only when none of the five display values differ.
            return base.IsChanged();
            
        }

        public override async Task<bool> SaveAsync()
        {
            // If no theme is selected, default(Theme) is stored instead of leaving the previous
            // theme.
            SettingsManager.Settings.Theme = SelectedTheme ?? default;
            SettingsManager.Settings.Culture = SelectedCulture;
            SettingsManager.Settings.StartMinimized = StartMinimized;
            SettingsManager.Settings.MinimizeToTrayIcon = MinimizeToTrayIcon;
            SettingsManager.Settings.Topmost = ShowWindowTopmost;

            // All five values are assigned before the base save, so whatever the base persists
            // already includes them.
            return await base.SaveAsync();
        }

        #endregion
    }
}
