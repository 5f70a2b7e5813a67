/*
 * Drives connected headsets from the phone's call state, the user's own do-not-disturb state and
 * the connection state, and turns headset button actions into events on the event service. On a
 * headless client or a terminal server no services are joined. Otherwise the service registers as
 * an event receiver and subscribes to own user state changes once both services can be found,
 * whether passed in or from the Splat locator. The headset wrapper exists only after
 * InitializeHeadsetSdks, and every call on it is skipped until then. Device changes and logins
 * report the connected headset product and manufacturer names to tracking when that set changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using SolvaRia.Headsets.Headsets;
using SolvaRia.Headsets.Interfaces;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Headsets
{
    public class HeadsetService : IEventReceiver, IHeadsetService, IDisposable
    {
        #region Log

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion Log

        private IEventService? _eventService;
        private IUciUserStateService? _uciUserStateService;
        private bool _isHeadlessOrRemote;
        private bool _isServicesConnected;

        public List<EventTypeFilter> EventTypeFilters { get; } =
        [
            EventTypeFilter.AudioEvents,
            EventTypeFilter.ConnectionEvents,
            EventTypeFilter.HardwareEvents,
            EventTypeFilter.OwnStateAndSettingsEvents
        ];

        /// <summary>
        /// The event service delivers only these types to OnEventReceived.
        /// </summary>
        public List<EventType> EventTypes { get; } =
        [
            EventType.AudioStateEvent,
            EventType.UciConnectionStateEvent,
            EventType.AnyDeviceChangedEvent
        ];

        private IHeadsets? _headsets;

        /// <summary>
        /// Names last reported to tracking; they are compared with the current set so unchanged
        /// headsets are not reported again.
        /// </summary>
        private HashSet<string> _trackedHeadsetProductNames = new();
        private HashSet<string> _trackedHeadsetManufacturerNames = new();

        public HeadsetService(
            IEventService? eventService = null,
            IUciUserStateService? uciUserStateService = null,
            bool isHeadlessClient = false
        )
        {
            // This starts as true, so an early return below leaves TryConnectServices doing
            // nothing.
            _isHeadlessOrRemote = true;
            if (isHeadlessClient)
            {
                Logger.Info("Headless client -> do not initialize headset service");
                return;
            }

            if (RdpUtils.IsRunningOnTerminalServer())
            {
                Logger.Info("Running on Terminal server -> do not initialize headset service");
                return;
            }

            _isHeadlessOrRemote = false;
            _eventService = eventService;
            _uciUserStateService = uciUserStateService;
            // If either service is not registered yet, the call returns and InitializeHeadsetSdks
            // tries again later.
            TryConnectServices();
        }

        /// <summary>
        /// Joins the event and user state services once they are registered (they may come after this service).
        /// </summary>
        private void TryConnectServices()
        {
            if (_isHeadlessOrRemote || _isServicesConnected)
            {
                return;
            }

            // Only missing services are looked up, so services passed to the constructor are kept.
            _eventService ??= Locator.Current.GetService<IEventService>();
            _uciUserStateService ??= Locator.Current.GetService<IUciUserStateService>();
            if (_eventService is null || _uciUserStateService is null)
            {
                return;
            }

            // Set before registering, so later calls never register or subscribe a second time.
            _isServicesConnected = true;
            _eventService.Register(this);
            _uciUserStateService.OwnUciUserStateChanged.Subscribe(OnOwnUserStateChanged);
        }

        /// <summary>Starts the headset SDKs (the startup does, after the login, when the settings ask for them).</summary>
        public void InitializeHeadsetSdks()
        {
            TryConnectServices();
            // A second call keeps the existing wrapper.
            if (_headsets is not null)
            {
                return;
            }

            _headsets = new HeadsetWrapper("CYTEREN", "Cyteren UCC");
            _headsets.HeadsetAction += (action, id, digits) =>
            {
                // Button actions are forwarded only once an event service is known; without one
                // they are dropped.
                _eventService?.Enqueue(new HeadsetActionEvent
                {
                    HeadsetAction = action,
                    PjCallId = id,
                    Digits = digits
                });
            };
        }

        public Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                case EventType.AudioStateEvent:
                    HandleAudioStateEvent((AudioStateEvent)eventBase);
                    break;
                case EventType.UciConnectionStateEvent:
                    HandleUciConnectionStateEvent((UciConnectionStateEvent)eventBase);
                    break;
                case EventType.AnyDeviceChangedEvent:
                    HandleAnyDeviceChangedEvent();
                    break;
            }

            // All handling is synchronous, so a completed task is returned; other event types are
            // ignored.
            return Task.CompletedTask;
        }

        public void CleanUpData(bool userChanged)
        {
        }

        private void HandleUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
        {
            switch (uciConnectionStateEvent.ConnectionState)
            {
                case UciConnectionState.ConnectionStateLoggedOut:
                case UciConnectionState.ConnectionStateFailed:
                case UciConnectionState.ConnectionStateFailedAuthentication:
                    // Any logout or failure clears the call display and turns do-not-disturb off
                    // on the headset.
                    _headsets?.SetIdle();
                    _headsets?.SetDnD(false);
                    break;
                case UciConnectionState.ConnectionStateLoggedIn:
                    // After login the connected headsets are reported to tracking.
                    TrackConnectedHeadsets();
                    break;
            }
        }

        private void OnOwnUserStateChanged(UciUserState? uciUserState)
        {
            if (uciUserState is null)
            {
                return;
            }

            // Do-not-disturb shows on the headset when either the user flag is set or the chat
            // presence is do-not-disturb.
            _headsets?.SetDnD(uciUserState.DoNotDisturb || uciUserState.ChatPresence == XmppPresenceState.DoNotDisturb);
        }

        private void HandleAudioStateEvent(AudioStateEvent audioStateEvent)
        {
            Logger.Info($"{audioStateEvent.PhoneAudioState}, pjCallId: {audioStateEvent.PjCallId}");

            // A call id of -1 resets the headset to idle whatever the audio state says.
            if (audioStateEvent.PjCallId == -1)
            {
                _headsets?.SetIdle();
                return;
            }

            // Audio states other than these three leave the headset unchanged.
            switch (audioStateEvent.PhoneAudioState)
            {
                case PhoneAudioState.Idle:
                    _headsets?.SetIdle();
                    break;
                case PhoneAudioState.Ringing:
                    _headsets?.SetRinging(audioStateEvent.PjCallId, audioStateEvent.PeerNumber,
                        audioStateEvent.PeerName
                    );
                    break;
                case PhoneAudioState.Connected:
                    _headsets?.SetConnected(audioStateEvent.PjCallId, audioStateEvent.PeerNumber,
                        audioStateEvent.PeerName
                    );
                    break;
            }
        }

        public void Dispose()
        {
            _headsets?.Dispose();
            // Cleared so that a later InitializeHeadsetSdks creates a new wrapper.
            _headsets = null;
        }

        private void HandleAnyDeviceChangedEvent()
        {
            // The device list is refreshed before it is read, so newly plugged or removed headsets
            // are counted.
            _headsets?.RefreshHidDevices();
            TrackConnectedHeadsets();
        }

        private void TrackConnectedHeadsets()
        {
            if (_headsets is null)
            {
                return;
            }

            IEnumerable<ConnectedHeadset> connectedHeadsets = _headsets.GetConnectedHeadsets();
            // Sets drop duplicate names, so two headsets of one model give one product name.
            HashSet<string> productNames = new();
            HashSet<string> manufacturerNames = new();
            foreach (ConnectedHeadset connectedHeadset in connectedHeadsets)
            {
                manufacturerNames.Add(connectedHeadset.ManufacturerName);
                productNames.Add(connectedHeadset.ProductName);
            }

            // Example: tracked products {A} and connected {A, B} differ, so the set is replaced
            // and both A and B are reported; connecting the same {A, B} again later reports
            // nothing, and with no headset ever connected both sets are empty and nothing is sent.
            if (!_trackedHeadsetProductNames.SetEquals(productNames))
            {
                _trackedHeadsetProductNames = productNames;
                foreach (string productName in _trackedHeadsetProductNames)
                {
                    TrackingUtils.TrackEvent(TrackedEvent.EvtHeadsetProductName, "Name",
                        productName
                    );
                }
            }

            if (!_trackedHeadsetManufacturerNames.SetEquals(manufacturerNames))
            {
                _trackedHeadsetManufacturerNames = manufacturerNames;
                foreach (string manufacturerName in _trackedHeadsetManufacturerNames)
                {
                    TrackingUtils.TrackEvent(TrackedEvent.EvtHeadsetManufacturerName, "Name",
                        manufacturerName
                    );
                }
            }
        }
    }
}
