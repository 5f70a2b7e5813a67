/*
 * Edits a single call-manager option, whether the window is brought to the foreground on a call,
 * by reloading it from SettingsManager.Settings on each activation, comparing against the store in
 * IsChanged and writing it back before the base save.
 */
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonyCallManagerViewModel : SettingsSectionViewModel
    {
        public override SettingsSection SettingsSection => SettingsSection.CallManager;

        private bool _setWindowToForegroundOnCall;
        public bool SetWindowToForegroundOnCall
        {
            get => _setWindowToForegroundOnCall;
            // RaiseAndSetIfChanged only notifies when the value actually differs, so reloading an
            // unchanged value on activation raises nothing.
            set => this.RaiseAndSetIfChanged(ref _setWindowToForegroundOnCall, value);
        }

        public SettingsTelephonyCallManagerViewModel()
        {
            Anchor = new AnchorViewModel(
                LocalizationResource.CommonCallManager,
                ImageManager.GetImageUri("telephone.svg", ImageCategory.Common));

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                SetWindowToForegroundOnCall = SettingsManager.Settings.SetWindowToForegroundOnCall;
            });
        }

        public override bool IsChanged()
        {
            // For example, stored true and edited false returns true here without consulting the
            // base class.
            if (SetWindowToForegroundOnCall != SettingsManager.Settings.SetWindowToForegroundOnCall)
            {
                return true;
            }

            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            // Written into the store before delegating so the base save sees the new value.
            SettingsManager.Settings.SetWindowToForegroundOnCall = SetWindowToForegroundOnCall;

            return await base.SaveAsync();
        }
    }
}
