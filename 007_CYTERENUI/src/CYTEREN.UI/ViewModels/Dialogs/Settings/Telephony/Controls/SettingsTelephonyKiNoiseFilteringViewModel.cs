/*
 * Edits whether noise filtering is used on calls. The flag is reloaded from
 * SettingsManager.Settings on each activation and compared against the store in IsChanged.
 * SaveAsync writes it to the store before the base save, and DoAfterSave sets it on the SIP
 * service so the running service follows the saved choice.
 */
using JetBrains.Annotations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonyKiNoiseFilteringViewModel : SettingsSectionViewModel
    {
        private readonly ISipService _sipService;

        public override SettingsSection SettingsSection => SettingsSection.TelephonyNoiseFiltering;

        [Reactive]
        public bool UseKiNoiseFiltering { get; set; }

        public SettingsTelephonyKiNoiseFilteringViewModel([CanBeNull] ISipService? sipService = null)
        {
            // Uses the injected service, or else the one registered with the Splat locator; the
            // null-forgiving operator means a missing registration leaves the field null.
            _sipService = sipService
                          ?? Splat.Locator.Current.GetService<ISipService>()!;

            Anchor = new AnchorViewModel(
                LocalizationResource.SettingsTelephonyNoiseFiltering,
                ImageManager.GetImageUri("noise_filtering.svg", ImageCategory.Settings));

            // Runs on every activation, discarding any unsaved edit made during an earlier one.
            this.WhenActivated((CompositeDisposable disposable) => { UseKiNoiseFiltering = SettingsManager.Settings.UseKiNoiseFiltering; });
        }

        public override bool IsChanged()
        {
            if (UseKiNoiseFiltering != SettingsManager.Settings.UseKiNoiseFiltering)
            {
                return true;
            }

            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            // Stored before delegating so the base save works on the new value.
            SettingsManager.Settings.UseKiNoiseFiltering = UseKiNoiseFiltering;

            return await base.SaveAsync();
        }

        protected override Task DoAfterSave()
        {
            // Hands the flag to the SIP service in addition to the settings store.
            _sipService.UseKiNoiseFiltering = UseKiNoiseFiltering;
            return base.DoAfterSave();
        }
    }
}
