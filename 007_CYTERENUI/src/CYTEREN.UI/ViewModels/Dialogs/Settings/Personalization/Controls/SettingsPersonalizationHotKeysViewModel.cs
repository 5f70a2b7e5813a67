/*
 * Edits the five global hotkeys and reports a validation error on the one the hotkey service
 * refuses to register. Each hotkey property has a reactive IsValid flag, and a validation rule
 * stays valid only while that flag is true. Setting a hotkey resets its flag to true, which clears
 * any earlier error. SaveAsync registers the hotkeys one by one through the service and stops at
 * the first refusal, setting that hotkey's flag to false. DoAfterSave then persists them through
 * the service. The five rule subscriptions are bundled into one disposable and released in
 * Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Hotkeys;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization.Controls
{
    public class SettingsPersonalizationHotKeysViewModel : SettingsSectionViewModel
    {
        #region Fields

        /// <summary>
        /// Taken from the constructor argument, or resolved from the Splat locator when the
        /// argument is null.
        /// </summary>
        private readonly IHotKeyService _hotKeyService;
        private bool _disposed;
        /// <summary>
        /// Holds the five validation rule subscriptions and is disposed once, from Dispose(true).
        /// </summary>
        private readonly IDisposable _cleanUp;

        #endregion

        #region Properties

        public override SettingsSection SettingsSection => SettingsSection.PersonalizationHotKeys;

        [Reactive]
        public bool DialSelectedNumberHotKeyIsValid { get; set; }
        
        [Reactive]
        public bool DialNumberFromClipboardHotKeyIsValid { get; set; }
        
        [Reactive]
        public bool AcceptSoftphoneCallHotKeyIsValid { get; set; }
        
        [Reactive]
        public bool DisconnectCurrentCallHotKeyIsValid { get; set; }
        
        [Reactive]
        public bool ToggleViewHotKeyIsValid { get; set; }
        
        private HotKey _dialSelectedNumberHotKey;

        public HotKey DialSelectedNumberHotKey
        {
            get => _dialSelectedNumberHotKey;
            // Any new value, including null, clears an error left by a failed registration,
            // because the flag is set to true unconditionally.
            set
            {
                _dialSelectedNumberHotKey = value;
                DialSelectedNumberHotKeyIsValid = true;
            }
        }
        
        private HotKey _dialNumberFromClipboardHotKey;

        public HotKey DialNumberFromClipboardHotKey
        {
            get => _dialNumberFromClipboardHotKey;
            set
            {
                _dialNumberFromClipboardHotKey = value;
                DialNumberFromClipboardHotKeyIsValid = true;
            }
        }
        
        private HotKey _acceptSoftphoneCallHotKey;

        public HotKey AcceptSoftphoneCallHotKey
        {
            get => _acceptSoftphoneCallHotKey;
            set
            {
                _acceptSoftphoneCallHotKey = value;
                AcceptSoftphoneCallHotKeyIsValid = true;
            }
        }
        
        private HotKey _disconnectCurrentCallHotKey;

        public HotKey DisconnectCurrentCallHotKey
        {
            get => _disconnectCurrentCallHotKey;
            set
            {
                _disconnectCurrentCallHotKey = value;
                DisconnectCurrentCallHotKeyIsValid = true;
            }
        }

        private HotKey _toggleViewHotKey;

        public HotKey ToggleViewHotKey
        {
            get => _toggleViewHotKey;
            set
            {
                _toggleViewHotKey = value;
                ToggleViewHotKeyIsValid = true;
            }
        }

        #endregion

        #region Constructors

        public SettingsPersonalizationHotKeysViewModel(IHotKeyService hotKeyService = null)
        {
            _hotKeyService = hotKeyService ?? Locator.Current.GetService<IHotKeyService>();

            Anchor = new AnchorViewModel(LocalizationResource.SettingsPersonalizationHotkeys, ImageManager.GetImageUri("gear.svg", ImageCategory.Common));

            // Each rule watches only its own flag and is valid exactly when the flag is true, so
            // validity comes from the outcome of SaveAsync rather than from inspecting the key.
            // All five rules share one message.
            var dialSelectedNumberValidation = this.ValidationRule(vm => vm.DialSelectedNumberHotKeyIsValid,
                isValid => isValid,
                _ => LocalizationResource.SettingsPersonalizationHotKeysNotAllowed);

            var dialNumberFromClipboardValidation = this.ValidationRule(vm => vm.DialNumberFromClipboardHotKeyIsValid,
                isValid => isValid,
                _ => LocalizationResource.SettingsPersonalizationHotKeysNotAllowed);
            
            var acceptSoftphoneCallValidation = this.ValidationRule(vm => vm.AcceptSoftphoneCallHotKeyIsValid,
                isValid => isValid,
                _ => LocalizationResource.SettingsPersonalizationHotKeysNotAllowed);
            
            var disconnectCurrentCallValidation = this.ValidationRule(vm => vm.DisconnectCurrentCallHotKeyIsValid,
                isValid => isValid,
                _ => LocalizationResource.SettingsPersonalizationHotKeysNotAllowed);

            var toggleViewValidation = this.ValidationRule(vm => vm.ToggleViewHotKeyIsValid,
                isValid => isValid,
                _ => LocalizationResource.SettingsPersonalizationHotKeysNotAllowed);

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                // Flags are reset before loading, so an error from an earlier failed save does not
                // survive reopening the section.
                DialSelectedNumberHotKeyIsValid = true;
                DialNumberFromClipboardHotKeyIsValid = true;
                AcceptSoftphoneCallHotKeyIsValid = true;
                DisconnectCurrentCallHotKeyIsValid = true;
                ToggleViewHotKeyIsValid = true;
                
                // Hotkeys are reloaded from the service on every activation, which discards
                // unsaved edits.
                DialSelectedNumberHotKey = _hotKeyService.GetHotkey(HotKeyType.DialSelectedNumber);
                DialNumberFromClipboardHotKey = _hotKeyService.GetHotkey(HotKeyType.DialNumberFromClipboard);
                AcceptSoftphoneCallHotKey = _hotKeyService.GetHotkey(HotKeyType.AcceptSoftphoneCall);
                DisconnectCurrentCallHotKey = _hotKeyService.GetHotkey(HotKeyType.DisconnectCurrentCall);
                ToggleViewHotKey = _hotKeyService.GetHotkey(HotKeyType.ToggleWindow);
            });

            // The rules are captured as locals and released together here, because the constructor
            // is the only place that holds them.
            _cleanUp = Disposable.Create(() =>
            {
                dialSelectedNumberValidation.Dispose();
                dialNumberFromClipboardValidation.Dispose();
                acceptSoftphoneCallValidation.Dispose();
                disconnectCurrentCallValidation.Dispose();
                toggleViewValidation.Dispose();
            });
        }

        #endregion

        #region Methods

        public override bool IsChanged()
        {
            // The service decides what counts as changed for each hotkey. The checks stop at the
            // first hotkey reported as changed.
            if (_hotKeyService.IsHotkeyChanged(DialSelectedNumberHotKey)) return true;
            if (_hotKeyService.IsHotkeyChanged(DialNumberFromClipboardHotKey)) return true;
            if (_hotKeyService.IsHotkeyChanged(AcceptSoftphoneCallHotKey)) return true;
            if (_hotKeyService.IsHotkeyChanged(DisconnectCurrentCallHotKey)) return true;
            if (_hotKeyService.IsHotkeyChanged(ToggleViewHotKey)) return true;

            return base.IsChanged();
        }

        public override async Task<bool> SaveAsync()
        {
            // Registration runs in a fixed order and returns at the first failure. For example, if
            // AcceptSoftphoneCall is refused, its flag becomes false and its rule shows the
            // not-allowed message. The last two hotkeys are not attempted, and base.SaveAsync is
            // not reached. The base save is reached only after all five register.
            if (!_hotKeyService.RegisterHotKey(DialSelectedNumberHotKey))
            {
                DialSelectedNumberHotKeyIsValid = false;
                return false;
            }
            
            if (!_hotKeyService.RegisterHotKey(DialNumberFromClipboardHotKey))
            {
                DialNumberFromClipboardHotKeyIsValid = false;
                return false;
            }
            
            if (!_hotKeyService.RegisterHotKey(AcceptSoftphoneCallHotKey))
            {
                AcceptSoftphoneCallHotKeyIsValid = false;
                return false;
            }
            
            if (!_hotKeyService.RegisterHotKey(DisconnectCurrentCallHotKey))
            {
                DisconnectCurrentCallHotKeyIsValid = false;
                return false;
            }

            if (!_hotKeyService.RegisterHotKey(ToggleViewHotKey))
            {
                ToggleViewHotKeyIsValid = false;
                return false;
            }

            return await base.SaveAsync();
        }

        /// <summary>
        /// This base hook is overridden to persist the hotkeys through the service, then continue
        /// with the base hook.
        /// </summary>
        protected override Task DoAfterSave()
        {
            _hotKeyService.SaveHotkeys();
            
            return base.DoAfterSave();
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The guard makes the rule cleanup run only once. The base Dispose is still called on
            // every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
        
        #endregion
    }
}
