using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Services.Hotkeys;
using CYTEREN.Utils;


namespace CYTEREN.UI.Services
{
    public class HotKeyService : IHotKeyService, IEventReceiver
    {
        private static readonly List<HotKey> DefaultHotkeys = new()
        {
            new HotKey(HotKeyType.ClipboardCall, Key.W, ModifierKeys.Control | ModifierKeys.Shift),
            new HotKey(HotKeyType.DialSelectedText, Key.None, ModifierKeys.None),
            new HotKey(HotKeyType.ReturnCall, Key.M, ModifierKeys.Control | ModifierKeys.Shift),
            new HotKey(HotKeyType.DisconnectCall, Key.A, ModifierKeys.Control | ModifierKeys.Shift)
        };

        private readonly NLog.Logger _logger =
            SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

        private readonly List<GlobalHotkey> _hotkeyRegistrations = new();
        private readonly IPhoneService _phoneService;
        private readonly IUciConnectionService _uciConnectionService;

        public List<Domain.Models.Events.EventTypeFilter> EventTypeFilters { get; } = new();

        public List<Domain.Models.Events.EventType> EventTypes { get; } = new()
        {
            Domain.Models.Events.EventType.ConnectionEnabledChanged
        };

        private readonly List<HotKey> _hotKeys;
        private bool _registerPremiumHotkeys;

        public HotKeyService(IPhoneService phoneService = null,
            IEventService eventService = null,
            IUciConnectionService uciConnectionService = null)
        {
            _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
            _uciConnectionService = uciConnectionService ?? Splat.Locator.Current.GetService<IUciConnectionService>();

            eventService ??= Splat.Locator.Current.GetService<IEventService>();

            _hotKeys = new List<HotKey>();
            LoadHotkeys();

            eventService?.Register(this);
        }

        #region IEventReceiver

        public Task OnEventReceived(Domain.Models.Events.EventBase eventBase)
        {
            if (eventBase.EventType == Domain.Models.Events.EventType.ConnectionEnabledChanged &&
                _uciConnectionService.SoftPhoneEnabled == false)
            {
                UnregisterPremiumHotkeys();
            }

            return Task.CompletedTask;
        }

        public void CleanUpData(bool userChanged)
        {
            UnregisterHotKeys();
        }

        #endregion

        public HotKey GetHotkey(HotKeyType hotKeyType)
        {
            return _hotKeys.SingleOrDefault(x => x.HotKeyType.Equals(hotKeyType));
        }

        public bool IsHotkeyChanged(HotKey hotKey)
        {
            return !hotKey.Equals(GetHotkey(hotKey.HotKeyType));
        }

        public void ReplaceHotkey(HotKey hotKey)
        {
            _hotKeys.Replace(GetHotkey(hotKey.HotKeyType), hotKey);
        }

        public void SaveHotkeys()
        {
            XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath("hotkeys.xml"), _hotKeys);
        }

        public void ReRegisterHotkeys()
        {
            UnregisterHotKeys();
            RegisterHotkeys(_registerPremiumHotkeys);
        }

        public void RegisterHotkeys(bool registerPremiumHotkeys)
        {
            _registerPremiumHotkeys = registerPremiumHotkeys;

            var clipboardCallHotkey = GetHotkey(HotKeyType.ClipboardCall);
            RegisterHotkey(clipboardCallHotkey, DialSelectedStringCallback);

            var dialSelectedText = GetHotkey(HotKeyType.DialSelectedText);
            RegisterHotkey(dialSelectedText, DialClipboardStringCallback);

            var returnCallHotkey = GetHotkey(HotKeyType.ReturnCall);
            RegisterHotkey(returnCallHotkey, AcceptCallCallback);

            var disconnectCallHotkey = GetHotkey(HotKeyType.DisconnectCall);
            RegisterHotkey(disconnectCallHotkey, DisconnectCallCallback);
        }

        public void UnregisterHotKeys()
        {
            var hotkeysWithoutRemote = _hotkeyRegistrations.Where(hotKeyRegistration => hotKeyRegistration.Id != 99)
                .ToArray();
            _hotkeyRegistrations.RemoveMany(hotkeysWithoutRemote);

            foreach (GlobalHotkey globalHotkey in hotkeysWithoutRemote)
            {
                globalHotkey.Dispose();
            }
        }

        private void LoadHotkeys()
        {
            var loadedHotkeys = XmlUtils.LoadXmlFile<List<HotKey>>(CommonUtils.GetCombinedSettingsPath("hotkeys.xml"));

            if (loadedHotkeys == null)
            {
                _hotKeys.AddRange(DefaultHotkeys);
                return;
            }

            _hotKeys.AddRange(loadedHotkeys);
        }

        private void RegisterHotkey(HotKey hotKey, Action callback)
        {
            if (hotKey.Key == Key.None)
            {
                return;
            }

            if (IsPremiumHotkey(hotKey.HotKeyType) && _registerPremiumHotkeys == false)
            {
                return;
            }

            var virtualKey = KeyInterop.VirtualKeyFromKey(hotKey.Key);
            var modifiers = (int)hotKey.Modifiers;
            var registration = GlobalHotkey.TryRegister((int)hotKey.HotKeyType, virtualKey, modifiers, callback);

            if (registration != null)
            {
                _hotkeyRegistrations.Add(registration);
            }
            else
            {
                _logger.Error("Failed to register hotkey.");
            }
        }

        private void DialSelectedStringCallback()
        {
            try
            {
                _logger.Trace("Hotkey pressed: Dial selected number");
                string dialString = string.Empty;

                if (NativeUtils.IsApplicationActivated())
                {
                    IntPtr focus = NativeUtils.GetFocus();
                    if (focus != IntPtr.Zero)
                    {
                        NativeUtils.SendMessage(focus, 769 /*WM_COPY*/, 0, 0);
                        _logger.Trace("Dial selected number");
                        dialString = ClipboardUtils.GetDialStringFromClipboard(false);
                    }
                }
                
                if (string.IsNullOrEmpty(dialString))
                {
                    _logger.Trace("Dial selected number from 3rd party app (get number via clipboard)");
                    dialString = ClipboardUtils.GetDialStringFromClipboard(true);
                }

                if (string.IsNullOrEmpty(dialString))
                {
                    _logger.Trace("No selected text retrieved via clipboard -> ignore");
                    return;
                }

                _logger.Trace("Dial: {0}", dialString);
                TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
                _phoneService.PlaceCallWithPhone(dialString, string.Empty, Domain.Models.Phone.PhoneNumberSource.Hotkey);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Dial selected string");
            }
        }

        private void DialClipboardStringCallback()
        {
            _logger.Trace("Hotkey pressed: Dial number from clipboard");
            string dialString = ClipboardUtils.GetDialStringFromClipboard();

            if (string.IsNullOrEmpty(dialString))
            {
                _logger.Trace("No text retrieved via clipboard -> ignore");
                return;
            }

            _logger.Trace("Dial: " + dialString);

            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            _phoneService.PlaceCallWithPhone(dialString, string.Empty, Domain.Models.Phone.PhoneNumberSource.Hotkey);
        }

        private void AcceptCallCallback()
        {
            _logger.Trace("Hotkey pressed: accept call");
            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            _phoneService.AnswerCall();
        }

        private void DisconnectCallCallback()
        {
            _logger.Trace("Hotkey pressed: disconnect call");
            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            _phoneService.HangupCall();
        }

        private void UnregisterPremiumHotkeys()
        {
            _logger.Trace("");
            try
            {
                foreach (GlobalHotkey hotkeyRegistration in _hotkeyRegistrations)
                {
                    if (IsPremiumHotkey((HotKeyType)hotkeyRegistration.Id))
                    {
                        hotkeyRegistration.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "RegisterHotkey");
            }
        }

        private void SetForegroundWindowCallback(IntPtr hwnd)
        {
            _logger.Trace("");
            bool result = NativeUtils.SetForegroundWindow(hwnd);
            _logger.Trace($"SetForegroundWindow returned {result}");
            _logger.Trace("Set at top of z-order");
            NativeUtils.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, true, true, false, true, false);
        }

        /// <summary>
        /// Only the ReturnCall hotkey is a premium hotkey currently
        /// </summary>
        private bool IsPremiumHotkey(HotKeyType hotKeyType)
        {
            return hotKeyType == HotKeyType.ReturnCall;
        }
    }
}
