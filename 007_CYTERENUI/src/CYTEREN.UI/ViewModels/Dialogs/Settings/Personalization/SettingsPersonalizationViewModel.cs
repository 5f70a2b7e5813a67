/*
 * Defines the Personalization category of the settings dialog, with its title, description and
 * icon, built from two sections: display and hotkeys. Only the hotkeys section has validation
 * rules, so its validity stream is forwarded into the category's IsValid. That subscription is
 * kept and disposed with the category.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization.Controls;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization
{
    public class SettingsPersonalizationViewModel : SettingsCategoryViewModel
    {
        #region Fields

        private bool _disposed;
        private readonly IDisposable _isValidSubscribe;

        #endregion

        #region Properties

        public override SettingsCategory Category => SettingsCategory.Personalization;
        public override string Title => LocalizationResource.SettingsPersonalizationTitle;
        public override string Description => LocalizationResource.SettingsPersonalizationDescription;
        public override Uri ImageUri => ImageManager.GetImageUri("paint_roller.svg", ImageCategory.Settings);

        #endregion

        #region Constructors

        public SettingsPersonalizationViewModel(SettingsViewModel settingsViewModel) : base(settingsViewModel)
        {
            // This is kept in a local, rather than only placed in the list, so that its validity
            // can be subscribed to below.
            var hotKeysViewModel = new SettingsPersonalizationHotKeysViewModel();

            SettingSections =
            [
                new SettingsPersonalizationDisplayViewModel(),
                hotKeysViewModel
            ];

            // Every validity change of the hotkeys section is pushed into the category's IsValid,
            // so a refused hotkey makes the whole category invalid until the flag is set true
            // again.
            _isValidSubscribe = hotKeysViewModel.IsValid().Subscribe(IsValid.OnNext);
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The guard makes the forwarding subscription end only once. The base Dispose always
            // runs.
            if (!_disposed)
            {
                if (disposing)
                {
                    _isValidSubscribe?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
        
        #endregion
    }
}
