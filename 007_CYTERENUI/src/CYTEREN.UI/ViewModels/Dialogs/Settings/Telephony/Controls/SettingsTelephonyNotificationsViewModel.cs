/*
 * Edits two notification options, for missed calls and for missed group calls, both mirrored in
 * SettingsManager.Settings. On each activation they are reloaded from the store. IsChanged reports
 * a change as soon as either differs from its stored value, and SaveAsync copies both back before
 * handing off to the base save. There is no service to update after saving, unlike the busy-light
 * and noise-filtering sections.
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
    public class SettingsTelephonyNotificationsViewModel : SettingsSectionViewModel
    {
        public override SettingsSection SettingsSection => SettingsSection.TelephonyNotifications;

        private bool _showMissedCallNotification;
        public bool ShowMissedCallNotification
        {
            get => _showMissedCallNotification;
            // RaiseAndSetIfChanged raises a property-changed notification only when the new value
            // differs from the field.
            set => this.RaiseAndSetIfChanged(ref _showMissedCallNotification, value);
        }

        private bool _showMissedGroupCallNotification;
        public bool ShowMissedGroupCallNotification
        {
            get => _showMissedGroupCallNotification;
            set => this.RaiseAndSetIfChanged(ref _showMissedGroupCallNotification, value);
        }

        public SettingsTelephonyNotificationsViewModel()
        {
            Anchor = new AnchorViewModel(
                LocalizationResource.CommonNotifications,
                ImageManager.GetImageUri("bell.svg", ImageCategory.Common));

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                // Both flags are read together so the section always starts from the stored pair,
                // replacing any unsaved edits.
                ShowMissedCallNotification = SettingsManager.Settings.ShowMissedCallNotification;
                ShowMissedGroupCallNotification = SettingsManager.Settings.ShowMissedGroupCallNotification;
            });
        }

        public override bool IsChanged()
        {
            // Checked in order and short-circuited: if the missed-call flag differs, the
            // group-call flag is not inspected.
            if (ShowMissedCallNotification != SettingsManager.Settings.ShowMissedCallNotification)
            {
                return true;
            }

            if (ShowMissedGroupCallNotification != SettingsManager.Settings.ShowMissedGroupCallNotification)
            {
                return true;
            }

            // Reached only when both flags match the store; the base class then decides whether
            // anything else changed.
            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            // Both values go into the store before delegating, so the base save sees them
            // together.
            SettingsManager.Settings.ShowMissedCallNotification = ShowMissedCallNotification;
            SettingsManager.Settings.ShowMissedGroupCallNotification = ShowMissedGroupCallNotification;

            return await base.SaveAsync();
        }
    }
}
