/*
 * Edits the call-waiting indication, which lives in a remote service rather than in the local
 * settings store. On activation it fetches the current value asynchronously and keeps it as a
 * baseline. IsChanged compares the edited value against that baseline, and SaveAsync sends the
 * edited value back to the service. Failures in either call are logged and swallowed.
 */
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonyCallWaitingViewModel : SettingsSectionViewModel
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        private readonly IOneHubMeService _oneHubMeService;

        /// <summary>
        /// Last value fetched from the service; this, not SettingsManager, is the baseline
        /// IsChanged compares against. It stays false until a fetch succeeds.
        /// </summary>
        private bool _oldCallWaitingEnabled;

        public override SettingsSection SettingsSection => SettingsSection.TelephonyCallWaiting;

        [Reactive]
        public bool CallWaitingEnabled { get; set; }

        public SettingsTelephonyCallWaitingViewModel(IOneHubMeService? oneHubMeService = null)
        {
            _oneHubMeService = oneHubMeService.EnsureService();

            Anchor = new AnchorViewModel(
                LocalizationResource.SettingsTelephonyCallWaiting,
                ImageManager.GetImageUri("call-waiting.svg", ImageCategory.Settings));

            // The async lambda is not awaited by WhenActivated, so the fetched value arrives after
            // activation returns; until then the properties keep their previous values.
            this.WhenActivated(async (CompositeDisposable disposable) =>
            {
                try
                {
                    _oldCallWaitingEnabled = await _oneHubMeService.GetCallWaitingIndicationAsync();
                    CallWaitingEnabled = _oldCallWaitingEnabled;
                }
                catch (Exception ex)
                {
                    // On failure both the baseline and the edited value are left as they were, so
                    // IsChanged keeps comparing against the older state.
                    Logger.Error(ex);
                }
            });
        }

        public override bool IsChanged()
        {
            if (CallWaitingEnabled != _oldCallWaitingEnabled)
            {
                return true;
            }

            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            try
            {
                // A failed call is only logged, and base.SaveAsync still runs, so its result does
                // not reflect this failure.
                await _oneHubMeService.SetCallWaitingIndicationAsync(CallWaitingEnabled);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return await base.SaveAsync();
        }
    }
}
