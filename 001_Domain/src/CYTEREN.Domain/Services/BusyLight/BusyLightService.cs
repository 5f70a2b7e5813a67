/*
 * Sets a BusyLight device from the local phone audio state combined with the user's own telephony
 * state and do-not-disturb flag. On a headless client or a terminal server the constructor returns
 * early and leaves _busyLight null, so every member checks for null and does nothing. Audio and
 * connection events arrive through OnEventReceived, and user-state changes arrive through a
 * subscription made in TryConnectServices. Each change updates the cached fields and recomputes
 * the mode with CombinedBusyLightState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using SolvaRia.BusyLight;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.BusyLight
{
    using BusyLight = SolvaRia.BusyLight.BusyLight;

    public class BusyLightService : AsyncQueue<Func<Task>>, IEventReceiver, IBusyLightService
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// These lists declare what this receiver handles; OnEventReceived acts only on the two
        /// EventTypes below and ignores anything else.
        /// </summary>
        public List<EventTypeFilter> EventTypeFilters { get; } = new () { 
            EventTypeFilter.AudioEvents, 
            EventTypeFilter.ConnectionEvents, 
            EventTypeFilter.OwnStateAndSettingsEvents 
        };

        public List<EventType> EventTypes { get; } = new () { 
            EventType.AudioStateEvent, 
            EventType.UciConnectionStateEvent 
        };

        /// <summary>
        /// Last known inputs; each handler updates its own part and recomputes the mode from all
        /// three.
        /// </summary>
        private PhoneAudioState _phoneAudioState;
        private TelephonyUserState _telephonyUserState;
        private bool _telephonyDnd;

        private readonly BusyLight _busyLight;
        private IEventService _eventService;
        private IUciUserStateService _uciUserStateService;
        private bool _isServicesConnected;

        /// <summary>
        /// Both services default to null and can then be resolved from the Splat locator instead.
        /// </summary>
        public BusyLightService(IEventService eventService = null, 
            IUciUserStateService uciUserStateService = null, 
            bool isHeadlessClient = false)
        {
            // Nicht-UI-Clients dürfen den BusyLightService nicht starten
            if (isHeadlessClient)
            {
                Logger.Info("Headless client -> do not initialize busylight service");
                return ;
            }

            if (RdpUtils.IsRunningOnTerminalServer())
            {
                Logger.Info("Running on Terminal server -> do not initialize busylight service");
                return ;
            }

            _busyLight = new BusyLight("CYTEREN");

            _eventService = eventService;
            _uciUserStateService = uciUserStateService;
            // Services may not be registered yet; in that case wiring is retried later, when
            // UseKuandoBusyLight is set.
            TryConnectServices();

            BeginQueueing();
        }

        /// <summary>
        /// Joins the event and user state services once they are registered (they may come after this service).
        /// </summary>
        private void TryConnectServices()
        {
            // The flag stops the receiver from being registered twice or subscribing to user-state
            // changes twice.
            if (_busyLight == null || _isServicesConnected)
            {
                return;
            }

            _eventService ??= Locator.Current.GetService<IEventService>();
            _uciUserStateService ??= Locator.Current.GetService<IUciUserStateService>();
            // The flag stays false when either service is missing, so a later call can try again.
            if (_eventService == null || _uciUserStateService == null)
            {
                return;
            }

            _isServicesConnected = true;
            _eventService.Register(this);
            _uciUserStateService.OwnUciUserStateChanged.Subscribe(
                uciUserState => OnOwnUserStateChangedAsync(uciUserState).Await());
        }

        public async Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                case EventType.UciConnectionStateEvent:
                    await HandleUciConnectionStateEvent((UciConnectionStateEvent) eventBase);
                    break;
                case EventType.AudioStateEvent:
                    await HandleAudioStateEvent((AudioStateEvent)eventBase);
                    break;
            }
        }

        public void CleanUpData(bool userChanged)
        {

        }

        /// <summary>
        /// Logout and both failure states force Unavailable with DND cleared. Any other connection
        /// state leaves the last user state in place until the next user-state update.
        /// </summary>
        private async Task HandleUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
        {
            switch (uciConnectionStateEvent.ConnectionState)
            {
                case UciConnectionState.ConnectionStateLoggedOut:
                case UciConnectionState.ConnectionStateFailed:
                case UciConnectionState.ConnectionStateFailedAuthentication:
                    _telephonyUserState = TelephonyUserState.Unavailable;
                    _telephonyDnd = false;
                    await DetermineAndSetCombinedBusyLightState();
                    break;
            }
        }
        
        private async Task OnOwnUserStateChangedAsync(UciUserState uciUserState)
        {
            // A null state is ignored and keeps the previous light mode.
            if (uciUserState == null)
            {
                return;
            }
            
            _telephonyUserState = uciUserState.TelephonyState;
            _telephonyDnd = uciUserState.DoNotDisturb;
            
            await DetermineAndSetCombinedBusyLightState();
        }

        private async Task HandleAudioStateEvent(AudioStateEvent audioStateEvent)
        {
            _phoneAudioState = audioStateEvent.PhoneAudioState;
            await DetermineAndSetCombinedBusyLightState();
        }

        private async Task DetermineAndSetCombinedBusyLightState()
        {
            if (_busyLight == null)
            {
                return;
            }

            await _busyLight.SetModeAsync(
                CombinedBusyLightState(_phoneAudioState, _telephonyUserState, _telephonyDnd));
        }

        /// <summary>
        /// Local ringing wins over everything. For example, Ringing audio with an Active user gives
        /// LocalRinging, not Talking. Otherwise the telephony state decides.
        /// </summary>
        public static BusyLightMode CombinedBusyLightState(PhoneAudioState phoneAudioState, TelephonyUserState telephonyUserState, bool telephonyDnd)
        {
            switch (phoneAudioState)
            {
                case PhoneAudioState.Ringing:
                    return BusyLightMode.LocalRinging;
                default:
                    switch (telephonyUserState)
                    {
                        case TelephonyUserState.Available:
                            // DND only affects the Available state; Active with DND still gives
                            // Talking.
                            return telephonyDnd ? BusyLightMode.DoNotDisturb : BusyLightMode.Available;
                        case TelephonyUserState.Ringing:
                            return BusyLightMode.Ringing;
                        case TelephonyUserState.Active:
                            return BusyLightMode.Talking;
                        case TelephonyUserState.QueuePause:
                            return BusyLightMode.QueuePause;
                        // Unavailable and any state not listed above show Unavailable.
                        default:
                            return BusyLightMode.Unavailable;
                    }
            }
        }

        /// <summary>
        /// Without a device, the getters return an empty list, an empty string, 0 or false, and the
        /// setters do nothing.
        /// </summary>
        public List<string> BusyLightRingingSounds => _busyLight?.BusyLightRingingSounds ?? new List<string>();

        public string BusyLightRingingSound
        {
            get => _busyLight?.BusyLightRingingSound ?? String.Empty;
            set
            {
                if (_busyLight == null) 
                    return;
                _busyLight.BusyLightRingingSound = value;
            }
        }

        public int BusyLightRingingVolume
        {
            get => _busyLight?.BusyLightRingingVolume ?? 0;
            set
            {
                if (_busyLight == null) 
                    return;
                _busyLight.BusyLightRingingVolume = value;
            }
        }

        public void StartRingingTest(string ringingSoundName, int ringingVolume)
        {
            _busyLight?.StartRingingTest(ringingSoundName, ringingVolume);
        }

        public void StopRingingTest()
        {
            _busyLight?.StopRingingTest();
        }

        public bool UseKuandoBusyLight
        {
            get => _busyLight?.UseBusyLight ?? false;
            set
            {
                // Setting this value also retries service wiring, so turning the light on can
                // complete a registration that failed in the constructor.
                TryConnectServices();
                if (_busyLight == null)
                    return;
                _busyLight.UseBusyLight = value;
            }
        }

        /// <summary>
        /// Runs each queued delegate by awaiting it.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }
    }
}
