/*
 * Bridges a TSP client base class and the app's phone service in both directions. Call commands
 * arriving through the base class's On… overrides are forwarded to the phone service. Going the
 * other way, it watches call groups and their participants, turns each participant change into a
 * ClientCall passed to SetCallState, and calls RemoveCall when a participant goes away. UCI
 * connection and SIP registration events from the event service drive RegisterAsync/UnRegister and
 * the connection state reported to the base class. Start-up (event registration plus the call
 * subscriptions) is done once by TryStart, and only after both the event and phone services can be
 * obtained.
 */
using System;
using SolvaRia.TspClient;
using NLog;
using SolvaRia.TspClient.Model;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using uci = de.cyteren.integration.uci.java.v30;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using DynamicData;
using Splat;

namespace CYTEREN.Domain.Services.Tapi
{
    public class TapiService : TspClientApi, ITapiService, IEventReceiver
    {
        /// <summary>
        /// Logger for the call-group, participant and error messages below.
        /// </summary>
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// These three services may be null after construction; TryStart fills whichever are still
        /// missing from the Splat locator on each attempt.
        /// </summary>
        private IEventService? _eventService;
        private IPhoneService? _phoneService;
        private IPhoneNumberConverterService? _phoneNumberConverterService;
        /// <summary>
        /// Holds subscriptions keyed by call group id and by participant id in one map. Because
        /// TryAdd is used, a second subscription under an id already present is not stored.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _disposableSubscriptions = new ConcurrentDictionary<string, IDisposable>();
        /// <summary>
        /// Set once by TryStart and never reset in this class, so the event registration and call
        /// observer are set up at most once.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Last known UCI and SIP states. SetUciLoggedIn/SetSipLoggedIn compare against these so
        /// that only real changes reach SetConnectionState.
        /// </summary>
        private bool _isLoggedIn;
        private bool _isSipLoggedIn;
        /// <summary>
        /// Target format used by ConvertPhoneNumberForTapi; it keeps the enum's default value until
        /// SetTapiCallerIdFormat is called.
        /// </summary>
        private PhoneNumberFormat _tapiCallierIdFormat;

        /// <summary>
        /// OnEventReceived switches on just these two event types; any other type falls through the
        /// switch and is ignored.
        /// </summary>
        public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter> { EventTypeFilter.ConnectionEvents };
        public List<EventType> EventTypes { get; } = new List<EventType> { EventType.UciConnectionStateEvent, EventType.SipRegistrationStateEvent };

        /// <summary>
        /// Chains to the main constructor with a fixed provider id and the application name
        /// "CYTEREN".
        /// </summary>
        public TapiService(
            IEventService? eventService = null,
            IPhoneService? phoneService = null,
            IPhoneNumberConverterService? phoneNumberConverterService = null)
            : this("6C098B3E-AEA0-470F-81C5-9FBC53AD0FB0", "CYTEREN", eventService, phoneService, phoneNumberConverterService)
        {
        }

        /// <summary>
        /// The TAPI provider of the given id and name; it joins the phone service (and with it starts) as soon as
        /// the older services are there: at once when they are, else when the settings are first applied after the login.
        /// </summary>
        public TapiService(string providerGuid, string applicationName,
            IEventService? eventService = null,
            IPhoneService? phoneService = null,
            IPhoneNumberConverterService? phoneNumberConverterService = null)
            : base(providerGuid, applicationName)
        {
            // Injected services are stored first so that TryStart's ??= keeps them and only
            // resolves the ones passed as null.
            _eventService = eventService;
            _phoneService = phoneService;
            _phoneNumberConverterService = phoneNumberConverterService;
            TryStart();
        }

        /// <summary>
        /// Attempts start-up. It is repeated from the constructor and from both public setters, so
        /// a service registered in the locator after construction is picked up on a later call.
        /// </summary>
        private void TryStart()
        {
            if (_isStarted)
            {
                return;
            }

            // ??= only looks up services still null, so an injected or earlier-resolved instance
            // is never replaced.
            _phoneService ??= Locator.Current.GetService<IPhoneService>();
            _phoneNumberConverterService ??= Locator.Current.GetService<IPhoneNumberConverterService>();
            _eventService ??= Locator.Current.GetService<IEventService>();
            // The number converter is not required here; without it ConvertPhoneNumberForTapi
            // passes numbers through unchanged.
            if (_eventService == null || _phoneService == null)
            {
                return;
            }

            // Marked started before registering, so any later TryStart returns at the first check.
            _isStarted = true;
            _eventService.Register(this);
            ConnectCallObserver();
        }

        /// <summary>
        /// Runs the base class's SetLogLevel on a thread-pool thread and completes when it returns.
        /// </summary>
        public async Task SetLogLevelAsync(int logLevel)
        {
            TryStart();
            await Task.Run(() =>
            {
                base.SetLogLevel(logLevel);
            });
        }

        /// <summary>
        /// Format the caller id (phone number) to be sent to TAPI: Phone number or username
        /// </summary>
        /// <param name="callerIdFormat">Phone number or username</param>
        public void SetTapiCallerIdFormat(PhoneNumberFormat callerIdFormat)
        {
            TryStart();
            // Affects only ClientCalls built after this call; states already sent are not re-sent.
            _tapiCallierIdFormat = callerIdFormat;
        }

        /// <summary>
        /// A null number is dropped without tracking or dialing. Otherwise the call is placed with
        /// an empty second argument and tagged as coming from TAPI.
        /// </summary>
        protected override void OnPlaceCall(string phoneNumber, string requestedClientCallId)
        {
            if (phoneNumber == null)
            {
                return;
            }

            TrackingUtils.TrackEvent(TrackedEvent.PlaceCall, "Source", "TAPI");

            _phoneService.PlaceCallWithPhone(phoneNumber, string.Empty, PhoneNumberSource.IsFromTapi, requestedClientCallId);
        }

        /// <summary>
        /// Each of these overrides forwards the base class's client call id unchanged, since
        /// ClientCallFromParticipant uses the participant id as that id.
        /// </summary>
        protected override void OnAcceptCall(string clientCallId)
        {
            _phoneService.AnswerCall(clientCallId);
        }

        protected override void OnHoldCall(string clientCallId)
        {
            _phoneService.Hold(clientCallId);
        }

        protected override void OnResumeCall(string clientCallId)
        {
            _phoneService.Resume(clientCallId);
        }

        protected override void OnTransferCall(string clientCallId, string clientCallIdOnHold)
        {
            _phoneService.Transfer(clientCallId, clientCallIdOnHold);
        }

        protected override void OnForwardCall(string clientCallId, string phoneNumber)
        {
            _phoneService.Forward(clientCallId, phoneNumber, PhoneNumberSource.IsFromTapi);
        }

        /// <summary>
        /// An attended transfer starts as a consultation call to phoneNumber placed from the
        /// existing call clientCallId.
        /// </summary>
        protected override void OnAttendedTransferCall(string clientCallId, string phoneNumber)
        {
            _phoneService.PlaceConsultationCall(phoneNumber, clientCallId, PhoneNumberSource.IsFromTapi);
        }

        protected override void OnPlayDtmf(string clientCallId, string digits)
        {
            _phoneService.PlayDtmf(clientCallId, digits);
        }

        protected override void OnHangupCall(string clientCallId)
        {
            _phoneService.HangupCall(clientCallId);
        }

        /// <summary>
        /// Nested subscriptions. For each added call group it subscribes to its participants, and
        /// for each participant it subscribes to its TAPI-relevant changes. Both inner
        /// subscriptions go into _disposableSubscriptions so the removal handlers can dispose them.
        /// </summary>
        private void ConnectCallObserver()
        {
            _phoneService.Connect()
                .OnItemAdded(callGroup =>
                {
                    _logger.Info($"Callgroup {callGroup.CallGroupId} added");
                    // The group's participant pipeline is stored under the call group id.
                    _disposableSubscriptions.TryAdd(callGroup.CallGroupId, callGroup
                        .ConnectParticipants().OnItemAdded(participant =>
                    {
                        _logger.Info($"CallParticipant {participant.CallParticipantId} added");
                        // Each participant's change stream is stored under its participant id.
                        _disposableSubscriptions.TryAdd(participant.CallParticipantId, participant
                            .HasTapiRelevantDataChanged
                            .Throttle(TimeSpan.FromMilliseconds(100))
                            .Subscribe(type =>
                            {
                                _logger.Info($"CallParticipant {participant.CallParticipantId} UCI call state: {participant.UciCallState}");
                                var clientCall = ClientCallFromParticipant(participant);

                                // UCI states with no mapping come back as None and are never
                                // passed to SetCallState.
                                if (clientCall.ClientCallState != ClientCallState.None)
                                {
                                    SetCallState(clientCall);
                                }
                            }));
                    }).OnItemRemoved(participant =>
                        {
                            _logger.Info($"CallParticipant {participant.CallParticipantId} removed");
                            try
                            {
                                // Participants with no stored subscription are skipped, so
                                // RemoveCall is only called for ids this class tracked.
                                if (!_disposableSubscriptions.TryGetValue(participant.CallParticipantId, out var subscription))
                                {
                                    return;
                                }

                                // RemoveCall runs before the change subscription is disposed. Any
                                // exception from either call is logged and does not reach the
                                // DynamicData pipeline.
                                RemoveCall(participant.CallParticipantId);
                                subscription.Dispose();
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e);
                            }
                        })
                        .Subscribe());
                })
                .OnItemRemoved(callGroup =>
                {
                    _logger.Info($"Callgroup {callGroup.CallGroupId} removed");
                    try
                    {
                        // This disposes only the group's participant pipeline; participant
                        // subscriptions are disposed in the participant removal handler.
                        if (_disposableSubscriptions.TryGetValue(callGroup.CallGroupId, out var subscription))
                        {
                            subscription.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                })
                .Subscribe();
        }

        /// <summary>
        /// Builds the TAPI view of a participant. Numbers go through ConvertPhoneNumberForTapi,
        /// names are copied as they are, and CallReason is the SIP status code, or 0 when there is
        /// no SIP call.
        /// </summary>
        private ClientCall ClientCallFromParticipant(CallParticipant callParticipant)
        {
            var clientCall = new ClientCall
            {
                ClientCallId = callParticipant.CallParticipantId,
                IsCaller = callParticipant.IsCaller,
                OwnNumber = ConvertPhoneNumberForTapi(callParticipant.OwnNumber),
                OwnName = callParticipant.OwnName,
                PeerNumber = ConvertPhoneNumberForTapi(callParticipant.PeerNumber),
                PeerName = callParticipant.PeerName,
                ForwarderNumber = ConvertPhoneNumberForTapi(callParticipant.ForwarderNumber),
                ForwarderName = callParticipant.ForwarderName,
                CallReason = callParticipant?.SipCall?.SipStatusCode ?? 0
            };

            // One-to-one mapping of forward types; None and any unlisted value give
            // CallForwardType.None.
            switch (callParticipant.UciForwardType)
            {
                case UciForwardType.CallForwardInteractive:
                    clientCall.ForwardType = CallForwardType.CallForwardInteractive;
                    break;

                case UciForwardType.CallForwardUnconditional:
                    clientCall.ForwardType = CallForwardType.CallForwardUnconditional;
                    break;

                case UciForwardType.CallForwardOnBusy:
                    clientCall.ForwardType = CallForwardType.CallForwardOnBusy;
                    break;

                case UciForwardType.CallForwardOnTimeout:
                    clientCall.ForwardType = CallForwardType.CallForwardOnTimeout;
                    break;

                case UciForwardType.CallPickedUp:
                    clientCall.ForwardType = CallForwardType.CallPickedUp;
                    break;

                case UciForwardType.CallBlindTransfer:
                    clientCall.ForwardType = CallForwardType.CallBlindTransfer;
                    break;

                case UciForwardType.CallTransfer:
                    clientCall.ForwardType = CallForwardType.CallTransfer;
                    break;

                case UciForwardType.CallBlindTransferReturn:
                    clientCall.ForwardType = CallForwardType.CallBlindTransferReturn;
                    break;

                case UciForwardType.None:
                default:
                    clientCall.ForwardType = CallForwardType.None;
                    break;
            }

            // When callback-on-busy is possible, this value replaces the SIP status code set
            // above.
            if (callParticipant.IsCallbackOnBusyPossible)
            {
                clientCall.CallReason = 486; //TAPI_CALLREASON_CB_BUSY
            }

            // Maps UCI call states to TAPI states, for example Ringback to Progress, Parked to
            // OnHold and Consult to OnHoldPendingTransfer. Any state not listed gives None, which
            // ConnectCallObserver filters out.
            switch (callParticipant.UciCallState)
            {
                case UciCallState.CallStateIncoming:
                    clientCall.ClientCallState = ClientCallState.Incoming;
                    break;

                case UciCallState.CallStateOutgoing:
                    clientCall.ClientCallState = ClientCallState.Dialing;
                    break;

                case UciCallState.CallStateRinging:
                    clientCall.ClientCallState = ClientCallState.Ringing;
                    break;

                case UciCallState.CallStateRingback:
                    clientCall.ClientCallState = ClientCallState.Progress;
                    break;

                case UciCallState.CallStateConnected:
                    clientCall.ClientCallState = ClientCallState.Connected;
                    break;

                case UciCallState.CallStateParked:
                    clientCall.ClientCallState = ClientCallState.OnHold;
                    break;

                case UciCallState.CallStateHangup:
                    clientCall.ClientCallState = ClientCallState.Disconnected;
                    break;

                case UciCallState.CallStateConsult:
                    clientCall.ClientCallState = ClientCallState.OnHoldPendingTransfer;
                    break;

                case UciCallState.CallStateConferenceActive:
                    clientCall.ClientCallState = ClientCallState.Conferenced;
                    break;

                case UciCallState.CallStateConferenceConsult:
                    clientCall.ClientCallState = ClientCallState.OnHoldPendingConference;
                    break;

                case UciCallState.CallStateConferenceInactive:
                    clientCall.ClientCallState = ClientCallState.OnHoldWithNoAccess;
                    break;

                default:
                    clientCall.ClientCallState = ClientCallState.None;
                    break;
            }

            return clientCall;
        }

        /// <summary>
        /// Returns the number unchanged when there is no converter or when it is null or empty.
        /// Otherwise it converts it as a UCI caller id into the format chosen with
        /// SetTapiCallerIdFormat.
        /// </summary>
        private string ConvertPhoneNumberForTapi(string phoneNumber)
        {
            if (_phoneNumberConverterService == null)
            {
                return phoneNumber;
            }

            if (string.IsNullOrEmpty(phoneNumber))
            {
                return phoneNumber;
            }

            return _phoneNumberConverterService.ConvertPhoneNumber(phoneNumber, PhoneNumberSource.IsUciCallerId, _tapiCallierIdFormat);
        }

        /// <summary>
        /// The casts rely on the EventType value matching the concrete event class.
        /// </summary>
        public Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                case EventType.UciConnectionStateEvent:
                    OnUciConnectionStateEvent((UciConnectionStateEvent)eventBase);
                    break;

                case EventType.SipRegistrationStateEvent:
                    OnSipRegistrationStateEvent((SipRegistrationStateEvent)eventBase);
                    break;

            }

            return Task.CompletedTask;
        }

        private void OnUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
        {
            // The state change is handed to the base class's Enqueue rather than run on the event
            // service's call.
            Enqueue(() => SetUciLoggedIn(uciConnectionStateEvent.UciConnected));
        }

        private void OnSipRegistrationStateEvent(SipRegistrationStateEvent sipRegistrationStateEvent)
        {
            Enqueue(() => SetSipLoggedIn(sipRegistrationStateEvent.IsRegistered));
        }

        /// <summary>
        /// Repeated values are ignored: two true events in a row trigger only one
        /// SetConnectionState.
        /// </summary>
        private async Task SetUciLoggedIn(bool isLoggedIn)
        {
            if (isLoggedIn == _isLoggedIn)
            {
                return;
            }

            _isLoggedIn = isLoggedIn;

            await SetConnectionState();
        }

        private async Task SetSipLoggedIn(bool isSipLoggedIn)
        {
            if (isSipLoggedIn == _isSipLoggedIn)
            {
                return;
            }

            _isSipLoggedIn = isSipLoggedIn;

            await SetConnectionState();
        }

        /// <summary>
        /// The order differs by direction: registration happens before the state is reported, and
        /// unregistration after it. Example: UCI true with SIP false calls RegisterAsync and then
        /// SetConnectionState(true, false). A later UCI false makes both false, giving
        /// SetConnectionState(false, false) and then UnRegister. Every change while at least one
        /// side is up calls RegisterAsync again.
        /// </summary>
        private async Task SetConnectionState()
        {
            if (_isLoggedIn || _isSipLoggedIn)
            {
                await RegisterAsync();

                SetConnectionState(_isLoggedIn, _isSipLoggedIn);
            }
            else
            {
                SetConnectionState(_isLoggedIn, _isSipLoggedIn);
                UnRegister();
            }
        }

        /// <summary>
        /// Resets both flags and reports both as disconnected to the base class without calling
        /// UnRegister. The next true event from either source then counts as a change and registers
        /// again.
        /// </summary>
        public void CleanUpData(bool userChanged)
        {
            _isLoggedIn = false;
            _isSipLoggedIn = false;
            SetConnectionState(false, false);
        }
    }
}
