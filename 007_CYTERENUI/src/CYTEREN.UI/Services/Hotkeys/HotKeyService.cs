/*
 * Keeps the global keyboard shortcuts for dialing, answering, hanging up and toggling the main
 * window. They are loaded from a settings XML file or from built-in defaults, and each is bound to
 * a system-wide registration that runs a callback. All live registrations sit in one list shared
 * by the register, replace and unregister paths, and each registration's Id is the HotKeyType as
 * an int. Whenever the services connection turns connected, the registrations are cleared and
 * rebuilt on the UI thread, and a clean-up schedules their removal there. The accept-call key
 * counts as premium and is registered only while the flag from the last registration pass allows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Controls;
using CYTEREN.Utils;
using ReactiveUI;
using Splat;


namespace CYTEREN.UI.Services.Hotkeys
{
    public class HotKeyService : IHotKeyService, IEventReceiver
    {
        /// <summary>
        /// Used only when no hotkeys file can be loaded; entries with Key.None are kept in the list
        /// but never registered, because RegisterHotkey skips them.
        /// </summary>
        private static readonly List<HotKey> DefaultHotkeys = new()
        {
            new HotKey(HotKeyType.DialSelectedNumber, Key.W, ModifierKeys.Control | ModifierKeys.Shift),
            new HotKey(HotKeyType.DialNumberFromClipboard, Key.None, ModifierKeys.None),
            new HotKey(HotKeyType.AcceptSoftphoneCall, Key.M, ModifierKeys.Control | ModifierKeys.Shift),
            new HotKey(HotKeyType.DisconnectCurrentCall, Key.A, ModifierKeys.Control | ModifierKeys.Shift),
            new HotKey(HotKeyType.ToggleWindow, Key.None, ModifierKeys.None)
        };

        private readonly NLog.Logger _logger =
            SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// Live system registrations; each Id is the int value of a HotKeyType, and
        /// UnregisterHotKeys keeps any entry whose Id is 99.
        /// </summary>
        private readonly List<GlobalHotkey> _hotkeyRegistrations = new();
        private readonly IPhoneService _phoneService;
        private readonly IUciConnectionService _uciConnectionService;

        public List<Domain.Models.Events.EventTypeFilter> EventTypeFilters { get; } = new();

        /// <summary>
        /// Declares the soft phone configuration event as the one event type this receiver handles.
        /// </summary>
        public List<Domain.Models.Events.EventType> EventTypes { get; } = new()
        {
            Domain.Models.Events.EventType.UciSoftPhoneConfigurationEvent
        };

        private readonly List<HotKey> _hotKeys;
        /// <summary>
        /// Set by every RegisterHotkeys(bool) call and read by RegisterHotkey and
        /// ReRegisterHotkeys, so a re-registration repeats the premium decision of the last full
        /// pass.
        /// </summary>
        private bool _registerPremiumHotkeys;
        /// <summary>
        /// Updated by the phone service subscription in the constructor; the accept and disconnect
        /// callbacks do nothing while it is null.
        /// </summary>
        private CallGroup _primaryCallGroup;

        /// <summary>
        /// The hot keys of the settings; registered (on the UI thread) again whenever the services connect, when the soft phone
        /// is known, and unregistered when the connection is cleaned up.
        /// </summary>
        public HotKeyService(IPhoneService phoneService = null,
            IEventService eventService = null,
            IUciConnectionService uciConnectionService = null,
            IOneHubConnectionService oneHubConnectionService = null)
        {
            _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
            _uciConnectionService = uciConnectionService ?? Splat.Locator.Current.GetService<IUciConnectionService>();

            eventService ??= Splat.Locator.Current.GetService<IEventService>();

            _hotKeys = new List<HotKey>();
            // Loaded before any subscription is made, so the first connection-driven registration
            // already sees the stored keys.
            LoadHotkeys();
            _phoneService.PrimaryCallGroupChanged.Subscribe(callGroup => _primaryCallGroup = callGroup);
            (oneHubConnectionService ?? Splat.Locator.Current.GetService<IOneHubConnectionService>()).ServicesConnectionStatusChanged
                .Select(servicesConnectionStatus => servicesConnectionStatus.Connected)
                .DistinctUntilChanged()
                .Where(connected => connected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Runs on the main scheduler only when the status flips to connected, because
                    // DistinctUntilChanged drops repeated values and Where drops false; clearing
                    // first keeps the new registrations from being added beside the old ones.
                    UnregisterHotKeys();
                    // The parameterless overload reads SoftPhoneEnabled at this moment, so the
                    // accept key follows the soft phone state at connect time.
                    RegisterHotkeys();
                });

            // Registered last, after every field is set, so an event arriving at once finds the
            // service ready.
            eventService?.Register(this);
        }

        #region IEventReceiver

        public Task OnEventReceived(Domain.Models.Events.EventBase eventBase)
        {
            // Only an event that leaves the soft phone disabled acts here; an event reporting it
            // enabled registers nothing, and the premium key returns on a later registration pass.
            if (eventBase.EventType == Domain.Models.Events.EventType.UciSoftPhoneConfigurationEvent &&
                _uciConnectionService.SoftPhoneEnabled == false)
            {
                UnregisterPremiumHotkeys();
            }

            return Task.CompletedTask;
        }

        public void CleanUpData(bool userChanged)
        {
            // Unregistration is queued on the main scheduler, the same thread the connect handler
            // registers on, so this method returns before the keys are released.
            RxApp.MainThreadScheduler.Schedule(UnregisterHotKeys);
        }

        #endregion

        public HotKey GetHotkey(HotKeyType hotKeyType)
        {
            // Returns null when no entry has that type; SingleOrDefault throws if two entries
            // share a type, for example from a settings file that lists one twice.
            return _hotKeys.SingleOrDefault(x => x.HotKeyType.Equals(hotKeyType));
        }

        public bool IsHotkeyChanged(HotKey hotKey)
        {
            return !hotKey.Equals(GetHotkey(hotKey.HotKeyType));
        }

        public void ReplaceHotkey(HotKey hotKey)
        {
            // The DynamicData Replace swaps the entry at the existing entry's index, so the saved
            // file keeps its order.
            _hotKeys.Replace(GetHotkey(hotKey.HotKeyType), hotKey);
        }

        public void SaveHotkeys()
        {
            // Writes the in-memory list including replacements; changes made through ReplaceHotkey
            // or RegisterHotKey are only persisted once this is called.
            XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath("hotkeys.xml"), _hotKeys);
        }

        public void ReRegisterHotkeys()
        {
            UnregisterHotKeys();
            // Reuses the premium flag of the last RegisterHotkeys call instead of reading the soft
            // phone state again.
            RegisterHotkeys(_registerPremiumHotkeys);
        }

        public void RegisterHotkeys()
        {
            RegisterHotkeys(_uciConnectionService?.SoftPhoneEnabled ?? false);
        }

        public void RegisterHotkeys(bool registerPremiumHotkeys)
        {
            _registerPremiumHotkeys = registerPremiumHotkeys;

            foreach (var hotKey in _hotKeys)
            {
                // Adds registrations without removing existing ones, so callers clear first, as
                // ReRegisterHotkeys and the connect handler do; unassigned, callback-less and
                // disallowed premium keys are skipped inside RegisterHotkey.
                RegisterHotkey(hotKey, GetCallback(hotKey.HotKeyType));
            }
        }

        /// <summary>
        /// Takes the hot key in place of the one of its type and registers it; false when the system refuses the keys.
        /// </summary>
        public bool RegisterHotKey(HotKey hotKey)
        {
            // Finds the live registration by the int value of the type, the same Id RegisterHotkey
            // passes to TryRegister; it is removed and disposed first so the list never keeps a
            // stale entry for this type.
            var registration = _hotkeyRegistrations.FirstOrDefault(globalHotkey => globalHotkey.Id == (int)hotKey.HotKeyType);
            if (registration != null)
            {
                _hotkeyRegistrations.Remove(registration);
                registration.Dispose();
            }

            ReplaceHotkey(hotKey);
            // The stored hotkey is replaced even when nothing gets registered; an unassigned key
            // or a disallowed premium key still returns true.
            return RegisterHotkey(hotKey, GetCallback(hotKey.HotKeyType));
        }

        /// <summary>
        /// Types without a case map to null, which RegisterHotkey treats as nothing to register.
        /// </summary>
        private Action GetCallback(HotKeyType hotKeyType) => hotKeyType switch
        {
            HotKeyType.DialSelectedNumber => DialSelectedStringCallback,
            HotKeyType.DialNumberFromClipboard => DialClipboardStringCallback,
            HotKeyType.AcceptSoftphoneCall => AcceptCallCallback,
            HotKeyType.DisconnectCurrentCall => DisconnectCallCallback,
            HotKeyType.ToggleWindow => ToggleWindowCallback,
            _ => null
        };

        public void UnregisterHotKeys()
        {
            // ToArray takes a snapshot of every registration except Id 99, so the list can be
            // changed before those registrations are disposed.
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
            // Only a null result selects the defaults; a file that loads as an empty list leaves
            // the service with no hotkeys at all.
            var loadedHotkeys = XmlUtils.LoadXmlFile<List<HotKey>>(CommonUtils.GetCombinedSettingsPath("hotkeys.xml"));

            if (loadedHotkeys == null)
            {
                _hotKeys.AddRange(DefaultHotkeys);
                return;
            }

            _hotKeys.AddRange(loadedHotkeys);
        }

        private bool RegisterHotkey(HotKey hotKey, Action callback)
        {
            // Reported as success so an unassigned key is not logged or returned as a failed
            // registration.
            if (hotKey.Key == Key.None || callback == null)
            {
                return true;
            }

            if (IsPremiumHotkey(hotKey.HotKeyType) && _registerPremiumHotkeys == false)
            {
                return true;
            }

            // The WPF Key becomes a Win32 virtual-key code and the modifier flags are passed as
            // their int value; Control|Shift, for example, is 2|4 = 6.
            var virtualKey = KeyInterop.VirtualKeyFromKey(hotKey.Key);
            var modifiers = (int)hotKey.Modifiers;
            var registration = GlobalHotkey.TryRegister((int)hotKey.HotKeyType, virtualKey, modifiers, callback);

            // A null result means the combination could not be registered; it is logged and
            // reported as false, and nothing is added to the list.
            if (registration != null)
            {
                _hotkeyRegistrations.Add(registration);
                return true;
            }

            _logger.Error("Failed to register hotkey.");
            return false;
        }

        private void DialSelectedStringCallback()
        {
            try
            {
                _logger.Trace("Hotkey pressed: Dial selected number");
                string dialString = string.Empty;

                // Only while this application is active is the focused control sent the copy
                // message, after which the clipboard is read with the false argument.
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
                
                // If nothing came from this application's own window, the clipboard is read again
                // with true, which the trace text ties to selections in other applications.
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
                _phoneService.PlaceCallWithPhone(dialString, string.Empty, PhoneNumberSource.Hotkey);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so this callback does not throw back into
                // the hotkey registration.
                _logger.Error(ex, "Dial selected string");
            }
        }

        private void DialClipboardStringCallback()
        {
            _logger.Trace("Hotkey pressed: Dial number from clipboard");
            // Uses the default argument of GetDialStringFromClipboard; an empty result ends the
            // key press without dialing.
            string dialString = ClipboardUtils.GetDialStringFromClipboard();

            if (string.IsNullOrEmpty(dialString))
            {
                _logger.Trace("No text retrieved via clipboard -> ignore");
                return;
            }

            _logger.Trace("Dial: " + dialString);

            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            _phoneService.PlaceCallWithPhone(dialString, string.Empty, PhoneNumberSource.Hotkey);
        }

        private void AcceptCallCallback()
        {
            _logger.Trace("Hotkey pressed: accept call");
            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            // The participant comes from the last primary call group reported by the phone
            // service; with no group or participant the press does nothing.
            var callParticipantId = _primaryCallGroup?.PrimaryCallParticipant?.CallParticipantId;
            if (callParticipantId != null)
            {
                _phoneService.AnswerCall(callParticipantId);
            }
        }

        private void DisconnectCallCallback()
        {
            _logger.Trace("Hotkey pressed: disconnect call");
            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "Hotkey");
            // Same lookup as the accept key, but it hangs up the primary participant's call.
            var callParticipantId = _primaryCallGroup?.PrimaryCallParticipant?.CallParticipantId;
            if (callParticipantId != null)
            {
                _phoneService.HangupCall(callParticipantId);
            }
        }

        private void ToggleWindowCallback()
        {
            _logger.Trace("Hotkey pressed: toggle window");
            // The same key toggles: while the application is active it hides the dialog registered
            // as MainViewModel, otherwise it starts reactivating the main window without awaiting
            // it.
            if (NativeUtils.IsApplicationActivated())
            {
                Splat.Locator.Current.GetService<Dialogs.IDialogService>()?.Hide("MainViewModel");
                return;
            }

            Splat.Locator.Current.GetService<Windows.IWindowInteropService>()?.ReactivateMainAsync();
        }

        private void UnregisterPremiumHotkeys()
        {
            _logger.Trace("");
            try
            {
                // Maps each registration Id back to a HotKeyType and disposes only the ones
                // IsPremiumHotkey selects; errors are logged rather than thrown.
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
            return hotKeyType == HotKeyType.AcceptSoftphoneCall;
        }
    }
}
