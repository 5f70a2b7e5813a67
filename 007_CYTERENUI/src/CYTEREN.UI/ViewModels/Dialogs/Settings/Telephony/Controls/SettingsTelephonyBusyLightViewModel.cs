/*
 * Lets the user edit three busy-light options (whether the light is used, which ringing sound it
 * plays and how loud) and keeps them in step with the shared settings store and the busy-light
 * service. On each activation the three properties are reloaded from SettingsManager.Settings.
 * IsChanged compares them against that store, and SaveAsync writes them into it before handing off
 * to the base save. DoAfterSave then copies the same values onto the service. The list of
 * selectable sounds is taken from the service once, in the constructor.
 */
using JetBrains.Annotations;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.BusyLight;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonyBusyLightViewModel : SettingsSectionViewModel
    {
        private readonly IBusyLightService _busyLightService;

        public override SettingsSection SettingsSection => SettingsSection.TelephonyBusylight;

        [Reactive]
        public bool UseKuandoBusyLight { get; set; }

        [Reactive]
        public string KuandoBusyLightRingingSound { get; set; }

        public List<string> BusyLightRingingSounds { get; }

        [Reactive]
        public int KuandoBusyLightRingingVolume { get; set; }

        /// <summary>
        /// Fixed upper value of 5 for the ringing volume; nothing in this class clamps
        /// KuandoBusyLightRingingVolume to it.
        /// </summary>
        public int BusyLightMaxVolume => 5;

        public SettingsTelephonyBusyLightViewModel([CanBeNull] IBusyLightService? busyLightService = null)
        {
            // Falls back to the Splat locator when no service is passed in; if none is registered
            // there either, the field is null and the constructor fails when it reads the ringing
            // sounds below.
            _busyLightService = busyLightService
                                ?? Splat.Locator.Current.GetService<IBusyLightService>()!;

            Anchor = new AnchorViewModel(
                LocalizationResource.SettingsTelephonyBusylight,
                ImageManager.GetImageUri("busylight.svg", ImageCategory.Settings));

            // ReactiveUI runs this on every activation, so unsaved edits from an earlier
            // activation are overwritten with the stored values.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                UseKuandoBusyLight = SettingsManager.Settings.UseKuandoBusyLight;
                KuandoBusyLightRingingSound = SettingsManager.Settings.KuandoBusyLightRingingSound;
                KuandoBusyLightRingingVolume = SettingsManager.Settings.KuandoBusyLightRingingVolume;
            });

            BusyLightRingingSounds = _busyLightService.BusyLightRingingSounds;
        }

        /// <summary>
        /// Any one of the three values differing from the store is enough to report a change; only
        /// when all match does the base class decide.
        /// </summary>
        public override bool IsChanged()
        {
            if (UseKuandoBusyLight != SettingsManager.Settings.UseKuandoBusyLight)
            {
                return true;
            }

            if (KuandoBusyLightRingingSound != SettingsManager.Settings.KuandoBusyLightRingingSound)
            {
                return true;
            }

            if (KuandoBusyLightRingingVolume != SettingsManager.Settings.KuandoBusyLightRingingVolume)
            {
                return true;
            }

            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            SettingsManager.Settings.UseKuandoBusyLight = UseKuandoBusyLight;
            SettingsManager.Settings.KuandoBusyLightRingingSound = KuandoBusyLightRingingSound;
            SettingsManager.Settings.KuandoBusyLightRingingVolume = KuandoBusyLightRingingVolume;

            return await base.SaveAsync();
        }

        /// <summary>
        /// Pushes the edited values into the running service as well as the stored settings.
        /// </summary>
        protected override Task DoAfterSave()
        {
            _busyLightService.UseKuandoBusyLight = UseKuandoBusyLight;
            _busyLightService.BusyLightRingingSound = KuandoBusyLightRingingSound;
            _busyLightService.BusyLightRingingVolume = KuandoBusyLightRingingVolume;
            return base.DoAfterSave();
        }
    }
}
