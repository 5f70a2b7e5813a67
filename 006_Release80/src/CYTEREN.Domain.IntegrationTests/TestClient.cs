/*
 * Drives one softphone client for integration and load tests. The constructor builds REST, UCI,
 * SIP, phone, search and chat services around one shared event service, and binds their observable
 * collections into fields. LoginAsync must finish before the call, chat and BLF helpers are used.
 * It waits in turn for UCI, REST, chat and, when a soft phone is used, SIP. Tests then act through
 * the phone and chat wrappers and poll the bound collections with the WaitFor methods until a
 * state appears or a TimeoutException ends the wait. Two one-shot timers repeat automatic call
 * placing and periodic list and BLF loading, and a static counter shared by all instances caps
 * concurrent outbound calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using IO.Swagger.Model;
using NLog;
using org.jxmpp.jid;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Models.Uci.Group;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.BusyLight;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Headsets;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Various;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.WCF.Services.Interfaces;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Registers itself with the event service in the constructor and unregisters in Logout and
    /// Dispose. All incoming events arrive through OnEventReceived, which updates the REST and SIP
    /// state properties that LoginAsync polls.
    /// </summary>
    public class TestClient : IEventReceiver, IDisposable
    {
        #region Properties

        public string LoginId { get; }
        /// <summary>
        /// Passes the user state service's observable straight through, so subscribers see its
        /// notifications without any filtering here.
        /// </summary>
        public IObservable<string> OwnUserNameChanged => _uciUserStateService.OwnUserNameChanged;

        /// <summary>
        /// Both lists are returned live, not copied. OnGroupSettingAdded and OnGroupSettingRemoved
        /// change them whenever the group service reports a setting.
        /// </summary>
        public List<string> GroupNumbers => _groupNumbers;
        public List<string> GroupAccountIds => _groupAccountIds;
        /// <summary>
        /// True while at least one group reported through OnGroupSettingAdded had IsLoggedOn set;
        /// OnGroupSettingRemoved decrements the count again.
        /// </summary>
        public bool IsGroupMember => _countLoggedInGroups != 0;
        /// <summary>
        /// Falls back to an empty string when the chat service or its own id is null, so callers
        /// never get null here.
        /// </summary>
        public string JabberId => _chatService?.OwnJabberId ?? string.Empty;
        /// <summary>
        /// Upper bound on how many user accounts BlfSearch and ConfigureFunctionKeysAsync take from
        /// the list passed to InitBlfConfigAndListLoading. MaxCountGroupBlf caps the group accounts
        /// in the same way.
        /// </summary>
        public int MaxCountGroupBlf { get; set; }
        public int MaxCountUserBlf { get; set; }
        /// <summary>
        /// Only read by BlfSearch when SubscribeUserStates is false. It then starts all function
        /// key searches at once and awaits them together, instead of one after another.
        /// </summary>
        public bool ParallelBlfSearch { get; set; }
        /// <summary>
        /// When set, BlfSearch fetches user states instead of searching function keys. UseBlfSearch
        /// is then false, so the periodic timer no longer repeats the search.
        /// </summary>
        public bool SubscribeUserStates { get; set; }
        /// <summary>
        /// When set, each run of the periodic timer fetches the full call list through
        /// GetCallListEntries and discards the result.
        /// </summary>
        public bool ReadCallList { get; set; }
        /// <summary>
        /// When set, InitBlfConfigAndListLoading writes BLF function keys over REST first, and
        /// UseBlfSearch turns false so the timer skips BlfSearch.
        /// </summary>
        public bool UseConfiguredFunctionKeys { get; set; }
        private bool UseBlfSearch => !UseConfiguredFunctionKeys && !SubscribeUserStates && _uciFunctionKeyService != null; // no function key service off Windows (WPF images)
        /// <summary>
        /// Set only by HandleSipRegistrationStateEvent; the SIP phase of LoginAsync polls it.
        /// </summary>
        public bool SipRegistered { get; private set; }

        /// <summary>
        /// Read live from the UCI connection service on every access; the timer callbacks use it to
        /// skip work while logged out.
        /// </summary>
        public bool IsConnected =>
            _uciConnectionService.ConnectionState == UciConnectionState.ConnectionStateLoggedIn;

        /// <summary>
        /// Updated only by HandleRestConnectionStateEvent; LoginAsync polls it until it reports
        /// logged in.
        /// </summary>
        public RestConnectionState RestConnectionState { get; private set; }

        /// <summary>
        /// True for exactly the two failure states; a client that is still connecting or logged out
        /// is not faulted.
        /// </summary>
        public bool IsFaulted => _uciConnectionService.ConnectionState switch
        {
            UciConnectionState.ConnectionStateFailedAuthentication => true,
            UciConnectionState.ConnectionStateFailed => true,
            _ => false
        };

        public List<EventTypeFilter> EventTypeFilters { get; } = new()
        {
            EventTypeFilter.CallEvents,
            EventTypeFilter.OwnStateAndSettingsEvents,
            EventTypeFilter.ListEvents
        };

        /// <summary>
        /// OnEventReceived has one case for each of these seven event types; any other type falls
        /// through its switch and is ignored.
        /// </summary>
        public List<EventType> EventTypes { get; } = new()
        {
            EventType.UciConnectionStateEvent,
            EventType.UciCallListChangedEvent,
            EventType.UciVoicemailListChangedEvent,
            EventType.UciMonitorListChangedEvent,
            EventType.UciFaxListChangedEvent,
            EventType.RestConnectionStateEvent,
            EventType.SipRegistrationStateEvent
        };

        #endregion

        #region Ucmd, Rest & SIP Messages

        /// <summary>
        /// Every service built in the constructor receives this same instance, so their events and
        /// this client's handlers meet here.
        /// </summary>
        private readonly EventService _eventService = new(new List<EventType>
        {
            EventType.UciConnectionStateEvent,
            EventType.RestConnectionStateEvent
        });

        private readonly NLog.Logger _logger;
        /// <summary>
        /// Static, so every TestClient in the process shares one outbound call budget. Both fields
        /// are touched only under CallCounterLock.
        /// </summary>
        private static int _maxOutboundCallCount;
        private static int _currentOutboundCallCount;
        /// <summary>
        /// Holds the keys from the latest BlfSearch until ClearBlfSearchResults disposes them. The
        /// list also serves as the lock object guarding itself and _uciUserStates.
        /// </summary>
        private readonly List<UciFunctionKey> _uciFunctionKeys = new();
        private readonly List<UciUserState> _uciUserStates = new();

        private ReadOnlyObservableCollection<UciFunctionKey>
            _uciFunctionKeyObservableCollection;

        private ReadOnlyObservableCollection<UciRedirectSetting>
            _uciRedirectSettingsObservableCollection;

        internal ReadOnlyObservableCollection<CallGroup> CallGroupObservableCollection;
        internal ReadOnlyObservableCollection<UciUser> ObservableSearchResultUsers;
        internal ReadOnlyObservableCollection<ResolvedContact> ObservableSearchResultAddressBook;
        internal ReadOnlyObservableCollection<ResolvedContact> ObservableSearchResultOutlook;
        internal ReadOnlyObservableCollection<Peer2PeerChatSession> Peer2PeerChatSessions;
        internal ReadOnlyObservableCollection<MultiUserChatSession> MultiUserChatSessions;
        private ReadOnlyObservableCollection<UciGroupSetting> _groups;

        /// <summary>
        /// Maps call group ids and call participant ids to their subscriptions, so the removal
        /// handlers can dispose the right one. TryAdd keeps the first entry when an id repeats.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _disposableSubscriptions =
            new();

        private readonly List<string> _groupNumbers = new();
        private readonly List<string> _groupAccountIds = new();
        /// <summary>
        /// Counts group settings that arrived with IsLoggedOn set, minus those removed with it set.
        /// </summary>
        private int _countLoggedInGroups;
        private const int DefaultTimeOutSeconds = 20;
        /// <summary>
        /// Auto-answer waits a random 5 to 10 seconds. StartPlaceCallOneShotTimer also takes these
        /// two values as its interval when the placing interval fields are zero.
        /// </summary>
        private const int AnswerCallIntervalMinSec = 5;
        private const int AnswerCallIntervalMaxSec = 10;
        /// <summary>
        /// Connected calls are hung up after a random 50 to 70 seconds when
        /// HangupConnectedCallAfterTimeout is set.
        /// </summary>
        private const int HangupCallIntervalMinSec = 50;
        private const int HangupCallIntervalMaxSec = 70;
        /// <summary>
        /// Set true by both AutomaticallyPlaceCalls methods. StopAutomaticCallsToPeer leaves it
        /// set, so connected calls keep being hung up after that.
        /// </summary>
        private bool HangupConnectedCallAfterTimeout;
        /// <summary>
        /// Read by the ringing handler in OnCallParticipantAdded; while false, incoming calls are
        /// only counted as ringing and left alone.
        /// </summary>
        internal bool AutoAnswerCalls;
        /// <summary>
        /// The timer turns these into a random 100 to 140 second delay. The polling loops also pass
        /// BlfSearchIntervalMinSec to Thread.Sleep, where it means 100 milliseconds between checks.
        /// </summary>
        internal const int BlfSearchIntervalMinSec = 100;
        internal const int BlfSearchIntervalMaxSec = 140;
        /// <summary>
        /// Counters for placed, answered and connected calls. They are changed only through
        /// Interlocked.Increment, because timer and Task.Run threads update them concurrently.
        /// </summary>
        internal int CountPlacedCalls;
        internal int CountAnsweredCalls;
        internal int CountConnectedCalls;
        /// <summary>
        /// One entry in milliseconds is appended per BlfSearch run, covering the time from the
        /// first request to the last answer.
        /// </summary>
        internal List<double> BlfSearchDurations = new();
        private readonly RestLoginService _restLoginService;
        private readonly RestUsersService _restUsersService;
        private readonly RestPhoneNumbersService _restPhoneNumbersService;
        private readonly RestContactsService _restContactsService;
        private readonly RestFunctionKeysService _restFunctionKeysService;
        private readonly UciConnectionService _uciConnectionService;
        private readonly UciCallListService _uciCallListService;
        private readonly UciVoicemailListService _uciVoicemailListService;
        private readonly UciMonitorListService _uciMonitorListService;
        private readonly UciFaxListService _uciFaxListService;
        private readonly UciFunctionKeyService _uciFunctionKeyService;
        private readonly UciCallService _uciCallService;
        private readonly UciConferenceService _uciConferenceService;
        private readonly UciCallCompletionBusySubscriberService _uciCallCompletionBusySubscriberService;
        private readonly UciFaxService _uciFaxService;
        private readonly UciAccountService _uciAccountService;
        private readonly UciUserStateService _uciUserStateService;
        private readonly UciQueueService _uciQueueService;
        private readonly UciRedirectService _uciRedirectService;
        private readonly UciFmcPhoneService _uciFmcPhoneService;
        private readonly UciPhoneService _uciPhoneService;
        private readonly UciGroupService _uciGroupService;
        private readonly PhoneService _phoneService;
        /// <summary>
        /// Internal views that give test code direct access to the phone service, call list service
        /// and event service.
        /// </summary>
        internal IPhoneService Phone => _phoneService;
        internal RestCallsService RestCalls { get; }
        internal IEventService Events => _eventService;
        internal UciCallListService CallList => _uciCallListService;
        private readonly RingerService _ringerService;
        private readonly HeadsetService _headsetService;
        private readonly BusyLightService _busyLightService;
        private readonly SearchService _searchService;
        private readonly SipService _sipService;
        private readonly ChatService _chatService;
        private ConnectionSettings _connectionSettings;
        private bool _isDisposed;

        #endregion

        #region CTOR and DTOR

        /// <summary>
        /// Builds the services in dependency order: the REST login service comes first because the
        /// other REST services take it, and the UCI connection service comes before every UCI
        /// service. Observers are connected only after all services exist, and both timers are
        /// created without a due time, so neither fires until Change is called.
        /// </summary>
        public TestClient(bool isHeadlessClient, string loginId, string agentName)
        {
            LoginId = loginId;
            _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
            _logger.Info(string.Empty);
            _eventService.Register(this);

            _restLoginService = new RestLoginService(_eventService, agentName);
            _restPhoneNumbersService = new RestPhoneNumbersService(_restLoginService, _eventService);
            _restUsersService = new RestUsersService(_restLoginService, _eventService, _restPhoneNumbersService);
            _restContactsService = new RestContactsService(_restLoginService, _eventService);
            RestCalls = new RestCallsService(_restLoginService, _eventService);
            _restFunctionKeysService = new RestFunctionKeysService(_restLoginService, _eventService);
            _uciConnectionService = new UciConnectionService(_eventService, agentName);

            // Takes the REST user and phone number services, so it must be built after them and
            // before the list and phone services that receive it.
            var phoneNumberConverterService = new PhoneNumberConverterService(string.Empty, "721", "49", 
                false, _eventService, _restUsersService, _restPhoneNumbersService, agentName);

            _uciCallListService = new UciCallListService(_uciConnectionService, _eventService, phoneNumberConverterService, agentName);
            _uciVoicemailListService = new UciVoicemailListService(_uciConnectionService, _eventService, phoneNumberConverterService, agentName);
            _uciMonitorListService = new UciMonitorListService(_uciConnectionService, _eventService, phoneNumberConverterService, agentName);
            _uciFaxListService = new UciFaxListService(_uciConnectionService, _eventService, phoneNumberConverterService, agentName);
            _uciCallService = new UciCallService(_uciConnectionService, _eventService, agentName);
            _uciConferenceService = new UciConferenceService(_uciConnectionService, _eventService, agentName);
            _uciGroupService = new UciGroupService(_uciConnectionService, _eventService, agentName);
            // the function keys come with avatars, WPF images: the service runs where WPF does
            _uciFunctionKeyService = OperatingSystem.IsWindows() ? new UciFunctionKeyService(_uciConnectionService, _eventService, agentName) : null;
            _uciCallCompletionBusySubscriberService =
                new UciCallCompletionBusySubscriberService(_uciConnectionService, _eventService, agentName);
            _uciFaxService = new UciFaxService(_uciConnectionService, _eventService, agentName);
            _uciAccountService = new UciAccountService(_uciConnectionService, _eventService, agentName);
            _uciUserStateService = new UciUserStateService(_uciConnectionService, _eventService, agentName);
            _uciQueueService = new UciQueueService(_uciConnectionService, _eventService, agentName);
            _uciRedirectService = new UciRedirectService(_uciConnectionService, _eventService, agentName);
            _uciFmcPhoneService = new UciFmcPhoneService(_uciConnectionService, _eventService, agentName);
            _uciPhoneService = new UciPhoneService(_uciConnectionService, _eventService, agentName);
            _sipService = new SipService(_eventService, isHeadlessClient, agentName);
            _ringerService = new RingerService(_eventService, isHeadlessClient);
            _headsetService = new HeadsetService(_eventService, _uciUserStateService, isHeadlessClient);
            _busyLightService = new BusyLightService(_eventService, _uciUserStateService, isHeadlessClient);
            // Receives _uciFunctionKeyService, which is null off Windows.
            _phoneService = new PhoneService(_eventService, _uciConnectionService, _uciCallService,
                _uciConferenceService, _uciCallCompletionBusySubscriberService, _uciFunctionKeyService,
                _uciUserStateService, _sipService, phoneNumberConverterService, _restUsersService, agentName);
            _searchService = new SearchService(_uciAccountService, _uciUserStateService, _restContactsService, null);
            _chatService = new ChatService(_eventService, _restUsersService, _uciGroupService, agentName);

            // Each Connect... call binds a service's observable list into one of the collection
            // fields. The WaitFor methods and the timers read those fields, so they stay null
            // until this point.
            ConnectFunctionKeyObserver();
            ConnectCallObserver();
            ConnectSearchObserver();
            ConnectRedirectionsObserver();
            ConnectChatObserver();
            ConnectGroups(); 
            _placeCallTimer = new Timer(OnTimerPlaceCall);
            _loadKeysAndListsTimer = new Timer(OnTimerLoadKeysAndLists);
        }

        /// <summary>
        /// Calls Dispose, whose _isDisposed flag makes it do nothing if Dispose already ran.
        /// </summary>
        ~TestClient()
        {
            _logger.Info(string.Empty);
            Dispose();
        }

        #endregion

        #region Users, Phone Numbers

        #region Login and Logout

        /// <summary>
        /// One deadline of timeOutSeconds covers every phase. Each later phase gets only the time
        /// left over, and the method returns false as soon as any phase misses it. For example,
        /// with 20 seconds and a UCI login taking 6, REST gets up to about 14 seconds, chat what
        /// remains after REST, and SIP the rest.
        /// </summary>
        public async Task<bool> LoginAsync(
            ConnectionSettings connectionSettings, int timeOutSeconds)
        {
            _logger.Info(string.Empty);
            // Null settings throw at once instead of returning false. The settings are kept for
            // later reading of UseSoftPhone.
            _connectionSettings = connectionSettings ?? throw new Exception("Connection settings missing.");

            var tsStart = DateTime.Now;
            var timeoutLogin = tsStart + TimeSpan.FromSeconds(timeOutSeconds);
            _uciConnectionService.Login(_connectionSettings);

            _logger.Trace("Wait for UCi connection");
            // The outcome of this wait is not inspected; the remaining-time check right after it
            // decides whether to go on.
            await _uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedIn,
                TimeSpan.FromSeconds(timeOutSeconds));
            var durationSecondsLeft = (timeoutLogin - DateTime.Now).TotalSeconds;
            if (durationSecondsLeft < 0)
            {
                _logger.Error("Not registered within timeout");
                return false;
            }

            _logger.Trace("Wait for REST connection");

            // Each pass sleeps 100 ms, so durationSecondsLeft * 10 passes last about the remaining
            // seconds. For example, 14.3 seconds left allows up to 143 checks.
            for (var i = 0; i < durationSecondsLeft * 10; i++)
            {
                if (RestConnectionState == RestConnectionState.RestConnectionStateLoggedIn)
                {
                    _logger.Info("REST logged in");
                    break;
                }

                Thread.Sleep(BlfSearchIntervalMinSec);
            }

            // The loop may end by running out of passes or by break; this check is what separates
            // the two.
            if (RestConnectionState != RestConnectionState.RestConnectionStateLoggedIn)
            {
                _logger.Error("REST not registered within timeout");
                return false;
            }

            durationSecondsLeft = (timeoutLogin - DateTime.Now).TotalSeconds;
            if (durationSecondsLeft < 0)
            {
                _logger.Error("Not registered within timeout");
                return false;
            }

            _logger.Trace("Wait for chat connection");

            for (var i = 0; i < durationSecondsLeft * 10; i++)
            {
                if (_chatService.IsLoggedIn)
                {
                    _logger.Info("Chat logged in");
                    break;
                }

                Thread.Sleep(BlfSearchIntervalMinSec);
            }

            // Chat is required for every login, whether or not a soft phone is used.
            if (!_chatService.IsLoggedIn)
            {
                _logger.Error("Chat not logged in within timeout");
                return false;
            }

            // Without a soft phone there is no SIP registration to wait for. The result is the
            // current UCI state, which may have changed since the first wait.
            if (!connectionSettings.UseSoftPhone)
            {
                return IsConnected;
            }
            
            // The budget is recomputed because the REST and chat phases used part of it.
            durationSecondsLeft = (timeoutLogin - DateTime.Now).TotalSeconds;
            if (durationSecondsLeft < 0)
            {
                _logger.Error("Not registered within timeout");
                return false;
            }
            
            _logger.Trace("Wait for SIP connection");

            // The only exit that can return true after SIP registers. Running out of passes falls
            // through to the error below.
            for (var i = 0; i < durationSecondsLeft * 10; i++)
            {
                if (SipRegistered)
                {
                    _logger.Info("SIP registered");
                    return IsConnected;
                }

                Thread.Sleep(BlfSearchIntervalMinSec);
            }

            _logger.Error("SIP not registered within timeout");
            return false;
        }
        /// <summary>
        /// Sets the ceiling for all clients at once. While it is still 0, CanPlaceOutgoingCall
        /// refuses every call.
        /// </summary>
        internal static void SetMaximumOutboundCallCount(int maxOutboundCallCount)
        {
            lock (CallCounterLock)
            {
                _maxOutboundCallCount = maxOutboundCallCount;
            }
        }
        
        /// <summary>
        /// Checks and reserves a slot in one locked step, so two threads cannot both take the last
        /// slot. With a maximum of 3 and 3 calls counted, it returns false without changing the
        /// count.
        /// </summary>
        internal static bool CanPlaceOutgoingCall()
        {
            lock (CallCounterLock)
            {
                if (_currentOutboundCallCount >= _maxOutboundCallCount)
                {
                    return false;
                }
                ++_currentOutboundCallCount;
                return true;
            }
        }
        
        /// <summary>
        /// Releases one slot; the count never drops below zero even when more releases arrive than
        /// reservations.
        /// </summary>
        internal static void OutgoingCallGone()
        {
            lock (CallCounterLock)
            {
                if (_currentOutboundCallCount <= 0) return;
                --_currentOutboundCallCount;
            }
        }

        /// <summary>
        /// Clears nothing from _groupNumbersToCall. OnTimerPlaceCall prefers a non-empty group list
        /// over the peer number, so a list left by an earlier group run still wins.
        /// </summary>
        internal void AutomaticallyPlaceCallsToPeer(string peerClientNumber)
        {
            _peerClientNumber = peerClientNumber;
            HangupConnectedCallAfterTimeout = true;
            _placeCallsAutomatically = true;
            StartPlaceCallOneShotTimer();
        }
        
        /// <summary>
        /// Empties the peer number so that, if the group list is empty, OnTimerPlaceCall finds an
        /// empty number and places nothing.
        /// </summary>
        internal void AutomaticallyPlaceCallsToGroupNumbers(List<string> groupNumbers)
        {
            _peerClientNumber = string.Empty;
            _groupNumbersToCall = groupNumbers;
            HangupConnectedCallAfterTimeout = true;
            _placeCallsAutomatically = true;
            StartPlaceCallOneShotTimer();
        }

        /// <summary>
        /// Clearing the flag also stops the restart that OnCallParticipantRemoved would otherwise
        /// do; the timer is stopped so a pending tick does not fire.
        /// </summary>
        internal void StopAutomaticCallsToPeer()
        {
            _placeCallsAutomatically = false;
            StopPlaceCallTimer();
        }
        
        /// <summary>
        /// The account id lists must be set here before BlfSearch or ConfigureFunctionKeysAsync
        /// runs, because both index them directly. The configuration and user-state steps run once,
        /// in this order, before the periodic timer starts.
        /// </summary>
        internal async Task InitBlfConfigAndListLoading(List<string> groupAccountIds, List<string> userAccountIds)
        {
            _groupAccountIdsToSubscribe = groupAccountIds;
            _userAccountIdsToSubscribe = userAccountIds;

            if (UseConfiguredFunctionKeys)
            {
                await ConfigureFunctionKeysAsync();
            }

            if (SubscribeUserStates)
            {
                await BlfSearch();
            }
            
            StartLoadKeysAndListsTimer();
        }

        /// <summary>
        /// Stops the periodic timer before disposing the current keys, so a new search does not
        /// start while they are cleared.
        /// </summary>
        internal void StopAutomaticallySearchBusyLampFields()
        {
            StopLoadKeysAndListsTimer();
            ClearBlfSearchResults();
        }

        /// <summary>
        /// Caches the first result, so later calls skip REST. It picks the internal numbers, drops
        /// external ones, sorts them as strings and takes the first. For example, "205" and "1042"
        /// sort to "1042" first; with no internal number, the empty string is cached.
        /// </summary>
        public async Task<string> GetInternalNumberAsync()
        {
            if (!string.IsNullOrEmpty(_internalNumber)) return _internalNumber;
            var numbers = await _restUsersService.GetOwnDisplayNumbersAsync();
            if (numbers == null) return string.Empty;
            var numberList = numbers.Where(phoneNumberInfo => !phoneNumberInfo.IsExternal)
                .Select(phoneNumberInfo => phoneNumberInfo.Number).ToList();
            numberList.Sort();
            _internalNumber = numberList.Count == 0 ? string.Empty : numberList[0];
            return _internalNumber;
        }

        /// <summary>
        /// Returns an empty string when no own user is found, and "0" when the user has no Id.
        /// </summary>
        public async Task<string> GetAccountIdAsync()
        {
            var ownUser = await _restUsersService.GetOwnUserAsync();
            return ownUser?.Id.GetValueOrDefault(0).ToString() ?? string.Empty;
        }

        /// <summary>
        /// Takes the first mailbox from the voicemail service's cache without a server request; an
        /// empty or null cache yields an empty string.
        /// </summary>
        public string GetMailboxId()
        {
            var uciMailboxList = _uciVoicemailListService.GetCachedMailboxes();
            if (uciMailboxList is {Count: > 0})
            {
                return uciMailboxList.First().MailboxId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Polls every 100 ms on a pool thread. It sleeps at least once, even when the state
        /// already matches. It either returns true or throws TimeoutException, so false is never
        /// returned.
        /// </summary>
        public async Task<bool> WaitForCallState(CallParticipant callParticipant,
            UciCallState uciCallState, int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId}, participant {callParticipant.CallParticipantId} waiting for call state {uciCallState} for max {timeOutSeconds} seconds");
            var succeeded = false;
            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Client {LoginId}, participant {callParticipant.CallParticipantId} waiting for call state {uciCallState} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }
                    Thread.Sleep(BlfSearchIntervalMinSec);
                } while (callParticipant.UciCallState != uciCallState);

                _logger.Debug(
                    $"Client {LoginId}, participant {callParticipant.CallParticipantId} reached call state {uciCallState}");
                succeeded = true;
            });
            return succeeded;
        }

        /// <summary>
        /// Looks for the one call group in the given state and asks it for a participant in that
        /// same state.
        /// </summary>
        public async Task<CallParticipant> WaitForCall(UciCallState uciCallState,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for call state {uciCallState} for max {timeOutSeconds} seconds");

            CallParticipant callParticipant = null;
            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                while (true)
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for call state {uciCallState} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }
                    Thread.Sleep(BlfSearchIntervalMinSec);
                    try
                    {
                        // SingleOrDefault throws when two groups share the state. The catch logs
                        // that and retries, so the wait succeeds only once exactly one group
                        // matches.
                        var callGroup =
                            CallGroupObservableCollection.SingleOrDefault(
                                cg => cg.UciCallState == uciCallState);
                        callParticipant = callGroup?.GetCallParticipantFromState(uciCallState);
                        if (callParticipant == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e);
                        continue;
                    }
                    break;
                }

                _logger.Debug($"Client {LoginId} reached call state {uciCallState}");
            });

            return callParticipant;
        }

        /// <summary>
        /// Same polling as the one-state overload, but the group and the participant are matched on
        /// separate states. This finds, for example, a held participant inside a connected group.
        /// </summary>
        public async Task<CallParticipant> WaitForCall(UciCallState uciCallStateCallGroup,
            UciCallState uciCallStateCallParticipant,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for call state {uciCallStateCallGroup} / {uciCallStateCallParticipant} for max {timeOutSeconds} seconds");

            CallParticipant callParticipant = null;
            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                while (true)
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for call state {uciCallStateCallGroup} / {uciCallStateCallParticipant} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }
                    Thread.Sleep(BlfSearchIntervalMinSec);
                    try
                    {
                        var callGroup =
                            CallGroupObservableCollection.SingleOrDefault(
                                cg => cg.UciCallState == uciCallStateCallGroup);
                        callParticipant = callGroup?.GetCallParticipantFromState(uciCallStateCallParticipant);
                        if (callParticipant == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e);
                        continue;
                    }
                    break;
                }

                _logger.Debug(
                    $"Client {LoginId} reached call state {uciCallStateCallGroup} / {uciCallStateCallParticipant}");
            });

            return callParticipant;
        }

        /// <summary>
        /// Ends when no call group lists the participant's id any more. An exception from
        /// SingleOrDefault, when two groups list it, is logged and polled again.
        /// </summary>
        public async Task WaitForCallRemoved(CallParticipant callParticipant,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for removed participant {callParticipant.CallParticipantId} for max {timeOutSeconds} seconds");

            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                while (true)
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for removed participant {callParticipant.CallParticipantId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }
                    Thread.Sleep(BlfSearchIntervalMinSec);
                    try
                    {
                        var callGroup =
                            CallGroupObservableCollection.SingleOrDefault(cg =>
                                cg.CallParticipantIds.Contains(callParticipant.CallParticipantId));
                        if (callGroup != null)
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e);
                        continue;
                    }
                    break;
                }

                _logger.Debug($"Client {LoginId}  removed participant {callParticipant.CallParticipantId}");
            });
        }

        /// <summary>
        /// Waits for an exact count, so a count that passes the target and moves on between two 100
        /// ms checks can still time out.
        /// </summary>
        public async Task WaitForCallGroupCount(int count,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for call group count {count} for max {timeOutSeconds} seconds");

            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for call group count {count} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }
                    Thread.Sleep(BlfSearchIntervalMinSec);
                } while (CallGroupObservableCollection.Count != count);

                _logger.Debug($"Client {LoginId} reached call group count {count}");
            });
        }

        #endregion

        #region Phone Operations

        /// <summary>
        /// The number is passed as user input with empty display name and empty extra field;
        /// placing goes through the phone service, which picks the phone.
        /// </summary>
        public void PlaceCall(string phoneNumber)
        {
            _phoneService.PlaceCallWithPhone(phoneNumber, string.Empty, PhoneNumberSource.IsUserInput, string.Empty);
        }

        public void PlayDtmf(CallParticipant callParticipant, string dtmfString)
        {
            _phoneService.PlayDtmf(callParticipant.CallParticipantId, dtmfString);
        }

        /// <summary>
        /// The 2 second pause happens on the caller's thread before answering. The auto-answer
        /// handler passes false because it has already waited its own random delay.
        /// </summary>
        public void AnswerCall(CallParticipant callParticipant, bool delayAction = true)
        {
            if (delayAction)
            {
                Thread.Sleep(2000);
            }

            _phoneService.AnswerCall(callParticipant.CallParticipantId);
        }

        public void HangupCall(CallParticipant callParticipant, bool delayAction = true)
        {
            if (delayAction)
            {
                Thread.Sleep(2000);
            }

            _phoneService.HangupCall(callParticipant.CallParticipantId);
        }

        /// <summary>
        /// Like the remaining wrappers below, this blocks the caller for 2 seconds before handing
        /// the participant's id to the phone service.
        /// </summary>
        public void QuitConferenceCall(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.QuitConferenceCall(callParticipant.CallParticipantId);
        }

        public void LeaveConferenceCall(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.LeaveConferenceCall(callParticipant.CallParticipantId);
        }

        public void JoinConferenceCall(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.JoinConference(callParticipant.CallParticipantId);
        }

        public void Hold(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.Hold(callParticipant.CallParticipantId);
        }

        public void Resume(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.Resume(callParticipant.CallParticipantId);
        }

        public void PlaceConsultationCall(string phoneNumber, CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.PlaceConsultationCall(phoneNumber, callParticipant.CallParticipantId,
                PhoneNumberSource.IsUserInput);
        }

        public void TransferConsultationCall(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.TransferConsultationCall(callParticipant.CallParticipantId);
        }

        public void TransferToConferenceConsultationCall(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.TransferToConferenceConsultationCall(callParticipant.CallParticipantId);
        }

        /// <summary>
        /// The phone service receives the active participant first and the held one second.
        /// </summary>
        public void TransferCall(CallParticipant callParticipantActive, CallParticipant callParticipantOnHold)
        {
            Thread.Sleep(2000);
            _phoneService.Transfer(callParticipantActive.CallParticipantId, callParticipantOnHold.CallParticipantId);
        }

        public void ForwardCall(CallParticipant callParticipant, string phoneNumber)
        {
            Thread.Sleep(2000);

            _phoneService.Forward(callParticipant.CallParticipantId, phoneNumber,
                PhoneNumberSource.IsUserInput);
        }

        public void TransferCallToVoicemail(CallParticipant callParticipant, string mailboxId)
        {
            Thread.Sleep(2000);
            _phoneService.TransferToVoicemailBox(callParticipant.CallParticipantId, mailboxId);
        }

        public void GrabVoicemailBoxCaller(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);

            _phoneService.GrabVoicemailBoxCaller(callParticipant.CallParticipantId);
        }

        /// <summary>
        /// Participant ids are passed in the order of the given list.
        /// </summary>
        public void Conference(List<CallParticipant> callParticipants)
        {
            Thread.Sleep(2000);
            var list = new List<string>();
            foreach (var callParticipant in callParticipants)
            {
                list.Add(callParticipant.CallParticipantId);
            }

            _phoneService.Conference(list);
        }

        public void RequestCallbackOnBusy(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.RequestCallbackOnBusy(callParticipant.CallParticipantId);
        }

        public void RemoveCallbackOnBusy(CallParticipant callParticipant)
        {
            Thread.Sleep(2000);
            _phoneService.RemoveCallbackOnBusy(callParticipant.CallParticipantId);
        }

        #endregion

        #region Primary Phone

        public async Task SetPrimaryPhoneIdAsync(string phoneId)
        {
            await _uciPhoneService.SetPrimaryPhoneIdAsync(phoneId);
        }
        
        public async Task<string> GetPrimaryPhoneIdAsync()
        {
            var primaryPhoneId = await _uciPhoneService.GetPrimaryPhoneIdAsync();
            return primaryPhoneId;
        }

        public string OwnSoftPhoneId => _uciPhoneService.OwnSoftPhoneId;
        
        #endregion

        /// <summary>
        /// Repeats until the bound call group collection is empty, hanging up every participant of
        /// the first group and then waiting 1 second for removals to show up in the collection.
        /// </summary>
        public void HangupAllCalls()
        {
            while (CallGroupObservableCollection.Any())
            {
                var callGroup = CallGroupObservableCollection.FirstOrDefault();
                if (callGroup == null) break;

                // Copies the ids first, because hanging up can change the group's participant list
                // while it is being walked.
                foreach (var callParticipantId in new List<string>(callGroup.CallParticipantIds.ToArray()))
                {
                    _phoneService.HangupCall(callParticipantId);
                }

                Thread.Sleep(1000);
            }
        }

        public async Task<bool> GetCallWaitingIndicationAsync()
        {
            return await _uciPhoneService.GetCallWaitingIndicationAsync();
        }

        public async Task SetCallWaitingIndicationAsync(bool enabled)
        {
            await _uciPhoneService.SetCallWaitingIndicationAsync(enabled);
        }
        #endregion

        #region Due to UcmdSpeed defect

        /// <summary>
        /// Takes one enabled redirect at a time from the bound collection, disables it, and waits
        /// 500 ms so the collection can reflect the change before the next check. It ends when none
        /// is enabled, or on the first exception, which is logged.
        /// </summary>
        public async Task SwitchOffAllRedirections()
        {
            while (true)
            {
                try
                {
                    var redirect = _uciRedirectSettingsObservableCollection?.FirstOrDefault(uciRedirectSetting =>
                        uciRedirectSetting.IsEnabled);
                    if (redirect == null)
                    {
                        break;
                    }

                    _logger.Info($"Switch off rediction: {redirect.CalledNumber}, {redirect.UciRedirectType}");
                    await _uciRedirectService.SetRedirectSettingAsync(redirect, false);
                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    break;
                }
            }
        }

        /// <summary>
        /// Fetches and deletes until a fetch comes back empty. The last pass sends a delete with an
        /// empty id list.
        /// </summary>
        public async Task ClearCallLists()
        {
            List<UciCallListEntry> entries;
            do
            {
                entries = await GetCallListEntries();
                await _uciCallListService.DeleteCallListEntriesAsync(
                    entries.Select(entry => entry.Id).ToList());
            } while (entries.Count > 0);
        }

        /// <summary>
        /// Requests every entry of both directions and results, from 2000-01-01 up to an hour past
        /// now, newest start time first, starting at offset 0. The later timestamp is passed first.
        /// </summary>
        private async Task<List<UciCallListEntry>> GetCallListEntries()
        {
            var timeStamp2 = DateTime.Now + new TimeSpan(1, 0, 0);
            var timeStamp1 = new DateTime(2000, 1, 1);
            const UciCallDirection direction =
                UciCallDirection.CdrDirectionBoth;
            const UciCallResult result =
                UciCallResult.CdrResultBoth;
            var searchSubString = string.Empty;
            const UciCallListEntryProperties fNameToRetrieve =
                UciCallListEntryProperties.CdrStartTime;
            const UciOrderDirection descending = UciOrderDirection.OrderDescending;
            const int fBegin = 0;
            var entries = await _uciCallListService.GetCallListAsync(timeStamp2, timeStamp1,
                direction, result, searchSubString, fNameToRetrieve, descending, fBegin,
                DefaultTimeOutSeconds);
            return entries;
        }

        #endregion

        #region Chat

        /// <summary>
        /// The null-conditional calls skip binding if the chat service is null, which would leave
        /// both session collections null.
        /// </summary>
        private void ConnectChatObserver()
        {
            _chatService?.ConnectPeer2PeerChatSessions()
                .Bind(out Peer2PeerChatSessions).Subscribe();

            _chatService?.ConnectMultiUserChatSessions()
                .Bind(out MultiUserChatSessions).Subscribe();
        }
        
        #region Groups

        /// <summary>
        /// The added and removed handlers keep the group numbers, account ids and logged-in count
        /// current. The true argument also runs the removed handler for groups still present when
        /// the subscription is disposed.
        /// </summary>
        private void ConnectGroups()
        { 
            _uciGroupService.Connect()
                .OnItemAdded(OnGroupSettingAdded)
                .OnItemRemoved(OnGroupSettingRemoved, true)
                .Bind(out _groups).Subscribe();
        }

        #endregion
        
        /// <summary>
        /// Opens or reuses a one-to-one session for the jabber id and returns the count from its
        /// send call.
        /// </summary>
        public async Task<int> SendChatMessageAsync(string jabberId, string message, string threadId)
        {
            var peer2PeerChatSession = await _chatService.OpenPeer2PeerChatSessionAsync(jabberId);
            return await peer2PeerChatSession.SendChatMessageAsync(message, threadId);
        }

        /// <summary>
        /// The transfer starts through the chat service, and the returned details are the ones it
        /// reports progress on.
        /// </summary>
        public async Task<FileTransferDetails> SendFile(string jabberId, string localFileFullPath)
        {
            var peer2PeerChatSession = await _chatService.OpenPeer2PeerChatSessionAsync(jabberId);
            return _chatService.SendFile(peer2PeerChatSession, localFileFullPath);
        }

        /// <summary>
        /// Runs in two phases under one deadline. First it polls every 200 ms for an incoming
        /// transfer waiting in SlotsRequested; then, after starting the receive, it polls until the
        /// transfer fails or completes. A failed transfer is returned rather than thrown, so
        /// callers must check Failed.
        /// </summary>
        public async Task<FileTransferDetails> ReceiveFile(string jabberId, string path,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            FileTransferDetails fileTransferDetails = null;
            await Task.Run(async () =>
            {
                var tp = DateTime.Now;
                var maxTime = tp + TimeSpan.FromSeconds(timeOutSeconds);
                var session = await OpenPeer2PeerChatSessionAsync(jabberId);
                if (session == null)
                {
                    throw new TimeoutException($"Could not find or create chat session for {jabberId}");
                }

                // Binding creates a live collection of the session's incoming transfers that the
                // polling loops below read.
                session.ConnectIncomingFileTransferList().Bind(out var incomingFileTransferList).Subscribe();

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for file transfer from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);

                    // SingleOrDefault throws when two incoming transfers are waiting at once,
                    // which ends the wait with that exception.
                    fileTransferDetails =
                        incomingFileTransferList.SingleOrDefault(ftDetails =>
                            !ftDetails.Outgoing && ftDetails.FileTransferStatus ==
                            FileTransferStatus.SlotsRequested);
                } while (fileTransferDetails == null);

                // From here the polling watches the same details object, whose status the chat
                // service updates.
                _chatService.ReceiveFile(session, fileTransferDetails, path);

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} receiving file transfer from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);
                } while (!fileTransferDetails.Failed &&
                         fileTransferDetails.FileTransferStatus != FileTransferStatus.Complete);
            });

            return fileTransferDetails;
        }

        /// <summary>
        /// Same two-phase polling as ReceiveFile, but after rejecting it waits for Refused. A
        /// failed transfer is returned with Failed set.
        /// </summary>
        public async Task<FileTransferDetails> RejectFile(string jabberId,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            FileTransferDetails fileTransferDetails = null;
            await Task.Run(async () =>
            {
                var tp = DateTime.Now;
                var maxTime = tp + TimeSpan.FromSeconds(timeOutSeconds);
                var session = await OpenPeer2PeerChatSessionAsync(jabberId);
                if (session == null)
                {
                    throw new TimeoutException($"Could not find or create chat session for {jabberId}");
                }

                session.ConnectIncomingFileTransferList().Bind(out var incomingFileTransferList).Subscribe();

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for file transfer from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);

                    fileTransferDetails =
                        incomingFileTransferList.SingleOrDefault(ftDetails =>
                            !ftDetails.Outgoing && ftDetails.FileTransferStatus ==
                            FileTransferStatus.SlotsRequested);
                } while (fileTransferDetails == null);

                _chatService.RejectFile(session, fileTransferDetails);

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} receiving file transfer from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);
                } while (!fileTransferDetails.Failed &&
                         fileTransferDetails.FileTransferStatus != FileTransferStatus.Refused);
            });

            return fileTransferDetails;
        }

        public async Task<Peer2PeerChatSession> OpenPeer2PeerChatSessionAsync(string jabberId)
        {
            return await _chatService.OpenPeer2PeerChatSessionAsync(jabberId);
        }

        /// <summary>
        /// Matches any message in the one-to-one session whose text contains messageText as a
        /// substring. More than one match makes SingleOrDefault throw and ends the wait, so test
        /// texts must be unique within the session.
        /// </summary>
        public async Task<ChatMessage> WaitForChatMessage(string jabberId, string messageText,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for chat message {messageText} from {jabberId} for max {timeOutSeconds} seconds");

            ChatMessage chatMessage = null;

            await Task.Run(async () =>
            {
                var tp = DateTime.Now;
                var maxTime = tp + TimeSpan.FromSeconds(timeOutSeconds);
                var session = await OpenPeer2PeerChatSessionAsync(jabberId);
                if (session == null)
                {
                    throw new TimeoutException($"Could not find or create chat session for {jabberId}");
                }

                // Binds the session's message list once; later messages show up in chatMessages
                // between the 200 ms polls.
                session.Connect().Bind(out var chatMessages).Subscribe();

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for chat message {messageText} from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);

                    chatMessage = chatMessages.SingleOrDefault(cg =>
                        cg.MessageText.Contains(messageText));
                } while (chatMessage == null);

                _logger.Debug(
                    $"Client {LoginId} received chat message {messageText} from {jabberId}");
            });

            return chatMessage;
        }

        public async Task<MultiUserChatSession> CreateTemporaryMultiUserChatAsync(string subject)
        {
            return await _chatService.CreateTemporaryMultiUserChatAsync(subject);
        }

        public async Task<MultiUserChatSession> CreateOrJoinPersistentMultiUserChatAsync(string name, string subject)
        {
            return await _chatService.CreateOrJoinPersistentMultiUserChatAsync(name, subject);
        }

        public async Task<bool> DestroyPersistentMultiUserChatAsync(EntityBareJid roomBareJid)
        {
            return await _chatService.DestroyPersistentMultiUserChat(roomBareJid);
        }

        /// <summary>
        /// Unlike the one-to-one overload, the room wait needs exact text equality. jabberId only
        /// appears in the log messages, and the session is not opened here.
        /// </summary>
        public async Task<ChatMessage> WaitForChatMessage(MultiUserChatSession multiUserChatSession, string jabberId,
            string messageText,
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            _logger.Debug(
                $"Client {LoginId} waiting for MUC chat message {messageText} from {jabberId} for max {timeOutSeconds} " +
                $"seconds");

            ChatMessage chatMessage = null;

            await Task.Run(() =>
            {
                var tp = DateTime.Now;
                var maxTime = tp + TimeSpan.FromSeconds(timeOutSeconds);

                multiUserChatSession.Connect().Bind(out var chatMessages).Subscribe();

                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for chat message {messageText} from {jabberId} exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);

                    chatMessage = chatMessages.SingleOrDefault(cg =>
                        cg.MessageText == messageText);
                } while (chatMessage == null);

                _logger.Debug(
                    $"Client {LoginId} received chat message {messageText} from {jabberId}");
            });

            return chatMessage;
        }

        /// <summary>
        /// Returns true or throws TimeoutException; false is never returned.
        /// </summary>
        public async Task<bool> WaitForChatArchiveSync(
            int timeOutSeconds = DefaultTimeOutSeconds)
        {
            var syncDone = false;
            await Task.Run(() =>
            {
                var maxTime = DateTime.Now + TimeSpan.FromSeconds(timeOutSeconds);
                do
                {
                    if (DateTime.Now > maxTime)
                    {
                        var msg =
                            $"Timeout: Client {LoginId} waiting for chat archive sync exceeded {timeOutSeconds} seconds";
                        _logger.Error(msg);
                        throw new TimeoutException(msg);
                    }

                    Thread.Sleep(200);
                } while (!_chatService.IsArchiveSynchronized);

                syncDone = true;
            });

            return syncDone;
        }
        #endregion
        
        /// <summary>
        /// Unregisters before logging out, so the logged-out state event is not handled here. It
        /// then waits up to 10 seconds for that state and pauses 2 more seconds.
        /// </summary>
        public async Task Logout()
        {
            _logger.Info(string.Empty);
            _eventService.Unregister(this);
            _uciConnectionService.Logout(true);
            await _uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedOut, TimeSpan.FromSeconds(10));
            Thread.Sleep(2000);
        }

        #region Dispose

        /// <summary>
        /// The flag turns repeated calls, including the one from the finalizer, into no-ops. Only
        /// chat, headset and SIP services are disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            _logger.Info(string.Empty);
            _isDisposed = true;
            _chatService.Dispose();
            _headsetService.Dispose();
            _sipService.Dispose();
            _eventService.Unregister(this);
        }

        #endregion

        #region IEventSubscriber Implementation

        /// <summary>
        /// Handles every event synchronously and returns a completed task. The as cast passes null
        /// to a handler if an event's type doesn't match its EventType.
        /// </summary>
        public Task OnEventReceived(EventBase eventBase)
        {
            _logger.Trace($"{eventBase.EventFilter} -> {eventBase.EventType}");
            switch (eventBase.EventType)
            {
                case EventType.UciConnectionStateEvent:
                    HandleUciConnectionStateEvent(eventBase as UciConnectionStateEvent);
                    break;
                case EventType.UciCallListChangedEvent:
                    HandleUciCallListChangedEvent(eventBase as UciCallListChangedEvent);
                    break;
                case EventType.UciVoicemailListChangedEvent:
                    HandleUciVoicemailListChangedEvent(eventBase as UciVoicemailListChangedEvent);
                    break;
                case EventType.UciFaxListChangedEvent:
                    HandleUciFaxListChangedEvent(eventBase as UciFaxListChangedEvent);
                    break;
                case EventType.UciMonitorListChangedEvent:
                    HandleUciMonitorListChangedEvent(eventBase as UciMonitorListChangedEvent);
                    break;
                case EventType.RestConnectionStateEvent:
                    HandleRestConnectionStateEvent(eventBase as RestConnectionStateEvent);
                    break;
                case EventType.SipRegistrationStateEvent:
                    HandleSipRegistrationStateEvent(eventBase as SipRegistrationStateEvent);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Left empty: this client keeps no cached data to drop when the user changes.
        /// </summary>
        public void CleanUpData(bool userChanged)
        {
        }

        #endregion
        
        /// <summary>
        /// Only the logged-in state leads anywhere, and its handler is empty. Any state outside the
        /// five listed throws, out of OnEventReceived and back to the event service.
        /// </summary>
        private void HandleUciConnectionStateEvent(
            UciConnectionStateEvent uciConnectionStateEvent)
        {
            switch (uciConnectionStateEvent.ConnectionState)
            {
                case UciConnectionState.ConnectionStateLoggedIn:
                    HandleLoggedIn();
                    break;
                case UciConnectionState.ConnectionStateLoggedOut:
                case UciConnectionState.ConnectionStateConnecting:
                case UciConnectionState.ConnectionStateFailedAuthentication:
                case UciConnectionState.ConnectionStateFailed:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The flag always follows the latest event, so a later deregistration sets it back to
        /// false.
        /// </summary>
        private void HandleSipRegistrationStateEvent(
            SipRegistrationStateEvent sipRegistrationStateEvent)
        {
            _logger.Trace(
                $"Account {sipRegistrationStateEvent.PjAccountId} registered: {sipRegistrationStateEvent.IsRegistered}, {sipRegistrationStateEvent.SipStatusCode} {sipRegistrationStateEvent.SipStatusText}");
            SipRegistered = sipRegistrationStateEvent.IsRegistered;
            // The error is logged for this one error code only; SipRegistered was already set
            // above either way.
            if (sipRegistrationStateEvent.ErrorCode == 70015)
            {
                _logger.Error("SIP registration failed with PJ_EEXISTS");
            }
        }

        private void HandleRestConnectionStateEvent(
            RestConnectionStateEvent restConnectionStateEvent)
        {
            RestConnectionState = restConnectionStateEvent.ConnectionState;
        }

        private void HandleLoggedIn()
        {
        }

        #region Search & BLF

        /// <summary>
        /// Off Windows the service is null, so no binding happens and
        /// _uciFunctionKeyObservableCollection stays null.
        /// </summary>
        private void ConnectFunctionKeyObserver()
        {
            _uciFunctionKeyService?.Connect().Bind(
                out _uciFunctionKeyObservableCollection).Subscribe();
        }

        /// <summary>
        /// SwitchOffAllRedirections reads this bound collection, so it must be connected before
        /// that method runs.
        /// </summary>
        private void ConnectRedirectionsObserver()
        {
            _uciRedirectService.Connect().Bind(
                out _uciRedirectSettingsObservableCollection).Subscribe();
        }

        /// <summary>
        /// Results of Search land in these three collections, which test code reads directly.
        /// </summary>
        private void ConnectSearchObserver()
        {
            _searchService.ConnectUserResults().Bind(
                out ObservableSearchResultUsers).Subscribe();
            _searchService.ConnectAddressBookResults().Bind(
                out ObservableSearchResultAddressBook).Subscribe();
            _searchService.ConnectOutlookResults().Bind(
                out ObservableSearchResultOutlook).Subscribe();
        }

        #endregion

        #region Calls

        /// <summary>
        /// Static, matching the static call counters, so instances in different threads serialise
        /// on one lock.
        /// </summary>
        private static readonly object CallCounterLock = new ();

        #region Observers

        /// <summary>
        /// Binding comes before the item handlers, so the collection the WaitFor methods poll and
        /// the participant subscriptions are both fed by the same subscription. The true argument
        /// also runs OnCallGroupRemoved for groups still present at unsubscribe.
        /// </summary>
        private void ConnectCallObserver()
        {
            _phoneService.Connect()
                .Bind(out CallGroupObservableCollection)
                .OnItemAdded(OnCallGroupAdded)
                .OnItemRemoved(OnCallGroupRemoved, true)
                .Subscribe();
        }

        /// <summary>
        /// Each group gets its own participant subscription, stored under the group id so
        /// OnCallGroupRemoved can dispose it.
        /// </summary>
        private void OnCallGroupAdded(CallGroup callGroup)
        {
            _logger.Info($"Callgroup {callGroup.CallGroupId} added");

            _disposableSubscriptions.TryAdd(callGroup.CallGroupId,
                callGroup.ConnectParticipants()
                    .OnItemAdded(OnCallParticipantAdded)
                    .OnItemRemoved(OnCallParticipantRemoved, true)
                    .Subscribe());
        }

        /// <summary>
        /// Watches one participant's UCI state and acts on ringing and connected; other states are
        /// only logged. The subscription is stored under the participant id for
        /// OnCallParticipantRemoved.
        /// </summary>
        private void OnCallParticipantAdded(CallParticipant participant)
        {
            _logger.Info($"CallParticipant {participant.CallParticipantId} added");
            _disposableSubscriptions.TryAdd(participant.CallParticipantId,
                participant.UciCallStateChanged.Subscribe(
                    uciCallState =>
                    {
                        _logger.Info(
                            $"CallParticipant {participant.CallParticipantId} UCI call state: {uciCallState}");
                        switch (uciCallState)
                        {
                            // The answer runs on a pool thread so the state notification isn't
                            // held up by the sleep.
                            case UciCallState.CallStateRinging:
                                Task.Run(() =>
                                {
                                    if (!AutoAnswerCalls) return;
                                    // The upper bound is raised by one because Random.Next
                                    // excludes it. A draw of 7 waits 7000 ms.
                                    Thread.Sleep(_random.Next(AnswerCallIntervalMinSec,
                                        AnswerCallIntervalMaxSec + 1) * 1000);
                                    // Rechecks after the delay, so a call that was answered, hung
                                    // up or picked up elsewhere meanwhile is neither answered nor
                                    // counted.
                                    if (participant.UciCallState != UciCallState.CallStateRinging)
                                    {
                                        return;
                                    }
                                    var cCalls = Interlocked.Increment(ref CountAnsweredCalls);
                                    _logger.Trace($"Count calls answered: {cCalls}");
                                    AnswerCall(participant, false);
                                });
                                break;
                            // Every connection is counted, including ones this client placed,
                            // before the hang-up flag is checked.
                            case UciCallState.CallStateConnected:
                                Task.Run(() =>
                                {
                                    var cCalls = Interlocked.Increment(ref CountConnectedCalls);
                                    _logger.Trace($"Count calls connected: {cCalls}");
                                    if (!HangupConnectedCallAfterTimeout)
                                    {
                                        return;
                                    }

                                    // A draw between 50 and 70 seconds, for example 63, keeps the
                                    // call up for 63000 ms. Skipping the 2 second delay of
                                    // HangupCall keeps that time exact.
                                    Thread.Sleep(_random.Next(HangupCallIntervalMinSec,
                                        HangupCallIntervalMaxSec + 1) * 1000);
                                    HangupCall(participant, false);
                                });

                                break;
                        }
                    }));
        }

        /// <summary>
        /// Disposes the participant's state subscription and, during automatic placing, releases
        /// one outbound slot and schedules the next call. Removals of incoming participants release
        /// slots as well; OutgoingCallGone keeps the count from going below zero.
        /// </summary>
        private void OnCallParticipantRemoved(CallParticipant participant)
        {
            _logger.Info($"CallParticipant {participant.CallParticipantId} removed");
            try
            {
                if (_disposableSubscriptions.TryGetValue(
                        participant.CallParticipantId, out var disposable))
                {
                    disposable.Dispose();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            // Runs on a pool thread so the removal notification returns before the timer is
            // rearmed.
            Task.Run(() =>
            {
                if (!_placeCallsAutomatically) return;
                OutgoingCallGone();
                StartPlaceCallOneShotTimer();
            });
        }

        /// <summary>
        /// Disposing the stored subscription ends the participant notifications for this group.
        /// </summary>
        private void OnCallGroupRemoved(CallGroup callGroup)
        {
            _logger.Info($"Callgroup {callGroup.CallGroupId} removed");
            try
            {
                if (_disposableSubscriptions.TryGetValue(
                        callGroup.CallGroupId, out var disposable))
                {
                    disposable.Dispose();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        
        #endregion
        
        #endregion
        
        #region Search & BLF

        /// <summary>
        /// Returns the group service's cached settings without a server request.
        /// </summary>
        public List<UciGroupSetting> GetGroupSettings()
        {
            return _uciGroupService.GetCachedGroupSettings();
        }

        /// <summary>
        /// The same string is passed as both search arguments of the search service; results arrive
        /// in the bound search collections and SearchFinished signals the end.
        /// </summary>
        public void Search(string searchString)
        {
            _searchService.Search(searchString, searchString);
        }

        public IObservable<string> SearchFinished => _searchService.SearchFinished;

        /// <summary>
        /// One-shot: the period of -1 means the timer fires once after a random 100 to 140 seconds.
        /// For example, a draw of 117 fires after 117000 ms. OnTimerLoadKeysAndLists rearms it each
        /// time.
        /// </summary>
        private void StartLoadKeysAndListsTimer()
        {
            _logger.Trace(string.Empty);
            _loadKeysAndListsTimer.Change(_random.Next(BlfSearchIntervalMinSec,
                BlfSearchIntervalMaxSec + 1) * 1000, -1);
        }

        /// <summary>
        /// Due time and period of -1 disable the timer without disposing it, so
        /// StartLoadKeysAndListsTimer can rearm it later.
        /// </summary>
        private void StopLoadKeysAndListsTimer()
        {
            _loadKeysAndListsTimer.Change(-1, -1);
        }

        /// <summary>
        /// While not connected it only rearms itself, so the cycle survives a lost connection and
        /// resumes once UCI is logged in again.
        /// </summary>
        private void OnTimerLoadKeysAndLists(object sender)
        {
            if (!IsConnected)
            {
                _logger.Trace($"Restart timer");
                StartLoadKeysAndListsTimer();
                return;
            }

            // The work runs on a pool thread, and the timer is rearmed only after it finishes.
            // Runs therefore never overlap, however long a BLF search takes.
            Task.Run(async () =>
            {
                if (ReadCallList)
                {
                    await GetCallListEntries();
                }

                if (UseBlfSearch)
                {
                    await BlfSearch();
                }

                _logger.Trace($"Restart timer");
                StartLoadKeysAndListsTimer();
            });
        }

        /// <summary>
        /// Picks a window of user accounts and the first group accounts. It then either fetches
        /// their user states or searches their function keys, in parallel or one by one. The
        /// duration is recorded, and the previous results are replaced under the lock.
        /// </summary>
        private async Task BlfSearch()
        {
            _logger.Trace("BLF-Search");
            var searchResultsUsers = new List<UciFunctionKey>();
            var searchResultsGroups = new List<UciFunctionKey>();
            var searchResultsTasks = new List<UciFunctionKey>();
            var searchResultUserStates = new List<UciUserState>();
            var randomUserAccountIds = new List<string>();
            var countGroupSubscriptions = MaxCountGroupBlf;
            var countUserSubscriptions = MaxCountUserBlf;
            // Chooses a random contiguous window of user ids. With 10 ids and a maximum of 4,
            // start is drawn from 0 to 6; a draw of 3 takes indices 3 to 6. With 4 or fewer ids,
            // start is 0 and all are taken.
            var start = _userAccountIdsToSubscribe.Count <= countUserSubscriptions
                ? 0
                : _random.Next(0, _userAccountIdsToSubscribe.Count - countUserSubscriptions + 1);
            for (var i = start; i < start + countUserSubscriptions; i++)
            {
                if (i >= _userAccountIdsToSubscribe.Count)
                {
                    break;
                }

                var userAccountId = _userAccountIdsToSubscribe[i];
                randomUserAccountIds.Add(userAccountId);
            }

            var startSearchTimeStamp = DateTime.Now;

            // Account ids must parse as int here; int.Parse throws on any other text, which ends
            // the search.
            if (SubscribeUserStates)
            {
                var accountIds = new List<int>();
                foreach (var userAccountId in randomUserAccountIds)
                {
                    accountIds.Add(int.Parse(userAccountId));
                }

                var count = 0;
                // count++ is compared before incrementing. With a maximum of 2 the loop adds the
                // first two groups and breaks at the third.
                foreach (var groupAccountId in _groupAccountIdsToSubscribe)
                {
                    if (count++ >= countGroupSubscriptions)
                    {
                        break;
                    }

                    accountIds.Add(int.Parse(groupAccountId));
                }

                _logger.Trace($"UserState Search");
                foreach (var accountId in accountIds)
                {
                    searchResultUserStates.Add(
                        await _uciUserStateService.GetUciUserStateAsync(accountId, true));
                }

                _logger.Info($"UserState Search - Subscribed user states: {searchResultUserStates.Count}");
            }
            else if (ParallelBlfSearch)
            {
                var tasks = new List<Task<List<UciFunctionKey>>>();
                foreach (var userAccountId in randomUserAccountIds)
                {
                    tasks.Add(_uciFunctionKeyService.SearchFunctionKeysAsync(userAccountId,
                        UciFunctionKeySearchType.SearchByAccountId, false));
                }

                var count = 0;
                foreach (var groupAccountId in _groupAccountIdsToSubscribe)
                {
                    if (count++ >= countGroupSubscriptions)
                    {
                        break;
                    }

                    tasks.Add(_uciFunctionKeyService.SearchFunctionKeysAsync(groupAccountId,
                        UciFunctionKeySearchType.SearchByAccountId, false));
                }

                _logger.Trace($"BLF-Search - wait for tasks");
                await Task.WhenAll(tasks);
                _logger.Trace($"BLF-Search - wait for tasks succeeded");
                foreach (var task in tasks)
                {
                    searchResultsTasks.AddRange(task.Result);
                }

                _logger.Info($"BLF-Search - Subscribed blf: {searchResultsTasks.Count}");
            }
            else
            {
                foreach (var userAccountId in randomUserAccountIds)
                {
                    var keys = await _uciFunctionKeyService.SearchFunctionKeysAsync(
                        userAccountId, UciFunctionKeySearchType.SearchByAccountId, false);
                    searchResultsUsers.AddRange(keys);
                }

                // Here the cap is checked against the number of keys collected so far, not the
                // number of group accounts searched. A search returning several keys therefore
                // fills the cap sooner.
                foreach (var groupAccountId in _groupAccountIdsToSubscribe)
                {
                    if (searchResultsGroups.Count >= countGroupSubscriptions)
                    {
                        break;
                    }

                    var keys = await _uciFunctionKeyService.SearchFunctionKeysAsync(
                        groupAccountId, UciFunctionKeySearchType.SearchByAccountId, false);
                    searchResultsGroups.AddRange(keys);
                }

                _logger.Info($"BLF-Search - Subscribed blf (groups): {searchResultsGroups.Count}");
                _logger.Info($"BLF-Search - Subscribed blf (users):  {searchResultsUsers.Count}");
            }

            var duration = DateTime.Now - startSearchTimeStamp;
            _logger.Info($"BLF-Search - duration:  {duration}");
            BlfSearchDurations.Add(duration.TotalMilliseconds);

            // ClearBlfSearchResults takes the same lock again, which works because Monitor locks
            // can be re-entered by the owning thread. The swap is therefore atomic against
            // StopAutomaticallySearchBusyLampFields.
            lock (_uciFunctionKeys)
            {
                ClearBlfSearchResults();
                _uciFunctionKeys.AddRange(searchResultsGroups);
                _uciFunctionKeys.AddRange(searchResultsUsers);
                _uciFunctionKeys.AddRange(searchResultsTasks);
                _uciUserStates.AddRange(searchResultUserStates);
            }
        }

        /// <summary>
        /// Disposes every stored key before dropping the references. When no keys are stored it
        /// returns early and leaves _uciUserStates as they are.
        /// </summary>
        private void ClearBlfSearchResults()
        {
            lock (_uciFunctionKeys)
            {
                if (!_uciFunctionKeys.Any())
                {
                    return;
                }

                foreach (var uciFunctionKey in _uciFunctionKeys)
                {
                    uciFunctionKey.Dispose();
                }

                _logger.Info($"BLF-Search - Unsubscribed blf: {_uciFunctionKeys.Count}");
                _uciFunctionKeys.Clear();
                _uciUserStates.Clear();
            }
        }

        /// <summary>
        /// Writes an empty key list to replace every configured key, and skips the write when the
        /// fetch returns an empty list. A null fetch result makes the comparison false, so the
        /// write still happens.
        /// </summary>
        public async Task ClearFunctionKeysAsync()
        {
            var keys = await _restFunctionKeysService.GetFunctionKeysAsync();
            if (keys?.Count == 0) return;
            await _restFunctionKeysService.UpdateFunctionKeysAsync(new List<FunctionKey>());
        }

        /// <summary>
        /// Replaces the server's function keys with one BLF key per chosen account: first the
        /// random window of users, as in BlfSearch, then the first groups. It then reads the keys
        /// back only to log their count.
        /// </summary>
        private async Task ConfigureFunctionKeysAsync()
        {
            _logger.Trace(string.Empty);
            await ClearFunctionKeysAsync();
            var randomUserAccountIds = new List<string>();
            var countGroupSubscriptions = MaxCountGroupBlf;
            var countUserSubscriptions = MaxCountUserBlf;
            var start = _userAccountIdsToSubscribe.Count <= countUserSubscriptions
                ? 0
                : _random.Next(0, _userAccountIdsToSubscribe.Count - countUserSubscriptions + 1);
            for (var i = start; i < start + countUserSubscriptions; i++)
            {
                if (i >= _userAccountIdsToSubscribe.Count)
                {
                    break;
                }

                var userAccountId = _userAccountIdsToSubscribe[i];
                randomUserAccountIds.Add(userAccountId);
            }

            // Group ids are appended after the users, so groups get the higher positions. For
            // example, 3 users and 2 groups give positions 0 to 2 and 3 to 4.
            var count = 0;
            foreach (var groupAccountId in _groupAccountIdsToSubscribe)
            {
                if (count++ >= countGroupSubscriptions)
                {
                    break;
                }

                randomUserAccountIds.Add(groupAccountId);
            }

            var functionKeys = new List<FunctionKey>();
            var pos = 0;
            foreach (var accountId in randomUserAccountIds)
            {
                // An id that does not parse gives BlfAccountId 0, while Name keeps the original
                // text.
                _ = int.TryParse(accountId, out var accountIdInt);
                var functionKey = new FunctionKey
                {
                    FunctionKeyType = FunctionKey.FunctionKeyTypeEnum.BUSYLAMPFIELD, BlfAccountId = accountIdInt,
                    Position = pos++, Name = accountId
                };
                functionKeys.Add(functionKey);
            }

            _logger.Info($"Configure {functionKeys.Count} BLF keys");
            await _restFunctionKeysService.UpdateFunctionKeysAsync(functionKeys);

            var configuredKeys = await _restFunctionKeysService.GetFunctionKeysAsync();
            _logger.Info($"Configured {configuredKeys.Count} BLF keys");
        }

        #endregion

        #region Automatic placing of calls

        /// <summary>
        /// A zero interval field falls back to 5 or 10 seconds. The fields start at 5 and 30, so
        /// the default delay is a random 5 to 30 seconds. The period of -1 makes each arming fire
        /// once.
        /// </summary>
        private void StartPlaceCallOneShotTimer()
        {
            if (_placeCallIntervalMinSec == 0)
            {
                _placeCallIntervalMinSec = AnswerCallIntervalMinSec;
            }

            if (_placeCallIntervalMaxSec == 0)
            {
                _placeCallIntervalMaxSec = AnswerCallIntervalMaxSec;
            }

            _placeCallTimer.Change(_random.Next(_placeCallIntervalMinSec, _placeCallIntervalMaxSec + 1) * 1000, -1);
        }

        private void StopPlaceCallTimer()
        {
            _placeCallTimer.Change(-1, -1);
        }

        /// <summary>
        /// Picks a target, reserves an outbound slot and places one call. The next tick is armed
        /// when a participant is removed, or here when no slot is free. An early return before that
        /// point arms nothing further.
        /// </summary>
        private void OnTimerPlaceCall(object sender)
        {
            if (!IsConnected) return;
            if (!_placeCallsAutomatically) return;

            string peerClientNumber;
            // A non-empty group list takes precedence over the peer number, and each tick picks
            // one of its numbers uniformly at random.
            if (_groupNumbersToCall == null || _groupNumbersToCall.Count == 0)
            {
                peerClientNumber = _peerClientNumber;
            }
            else
            {
                var index = _random.Next(0, _groupNumbersToCall.Count);
                peerClientNumber = _groupNumbersToCall[index];
            }

            if (string.IsNullOrEmpty(peerClientNumber)) return;
            // When all shared slots are taken, the timer is rearmed to try again later instead of
            // waiting for a removal.
            if (!CanPlaceOutgoingCall())
            {
                StartPlaceCallOneShotTimer();
                return;
            }
            
            // Errors from placing are swallowed; CountPlacedCalls only rises when PlaceCall
            // returns normally.
            try
            {
                PlaceCall(peerClientNumber);
                var cCalls = Interlocked.Increment(ref CountPlacedCalls);
                _logger.Trace($"Count calls placed: {cCalls}");
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        #region List Handling

        /// <summary>
        /// The four list change handlers are empty: list events reach OnEventReceived but cause no
        /// action.
        /// </summary>
        private void HandleUciCallListChangedEvent(
            UciCallListChangedEvent uciCallListChangedEvent)
        {
        }

        private void HandleUciVoicemailListChangedEvent(
            UciVoicemailListChangedEvent uciVoicemailListChangedEvent)
        {
        }

        private void HandleUciFaxListChangedEvent(
            UciFaxListChangedEvent uciFaxListChangedEvent)
        {
        }

        private void HandleUciMonitorListChangedEvent(
            UciMonitorListChangedEvent uciMonitorListChangedEvent)
        {
        }

        #endregion
        
        /// <summary>
        /// Group ids are added as they come, while phone numbers are added only when not already
        /// present. Two groups with the same number list it once.
        /// </summary>
        private void OnGroupSettingAdded(UciGroupSetting uciGroupSetting)
        {
            if (uciGroupSetting.IsLoggedOn)
            {
                _countLoggedInGroups++;
            }

            _groupAccountIds.Add(uciGroupSetting.GroupId);
            foreach (var phoneNumber in uciGroupSetting.PhoneNumbers)
            {
                if (!_groupNumbers.Contains(phoneNumber))
                {
                    _groupNumbers.Add(phoneNumber);
                }
            }
        }

        /// <summary>
        /// Removes each of the group's numbers once from the shared number list.
        /// </summary>
        private void OnGroupSettingRemoved(UciGroupSetting uciGroupSetting)
        {
            if (uciGroupSetting.IsLoggedOn)
            {
                _countLoggedInGroups--;
            }

            _groupAccountIds.Remove(uciGroupSetting.GroupId);
            foreach (var phoneNumber in uciGroupSetting.PhoneNumbers)
            {
                _groupNumbers.Remove(phoneNumber);
            }
        }

        /// <summary>
        /// Set by the Automatically... methods and cleared by StopAutomaticCallsToPeer;
        /// OnTimerPlaceCall and OnCallParticipantRemoved check it before acting.
        /// </summary>
        private bool _placeCallsAutomatically;
        private readonly Timer _placeCallTimer;
        private readonly Timer _loadKeysAndListsTimer;
        private string _peerClientNumber;
        /// <summary>
        /// Set by AutomaticallyPlaceCallsToGroupNumbers and never cleared. OnTimerPlaceCall picks
        /// from it whenever it holds numbers.
        /// </summary>
        private List<string> _groupNumbersToCall;
        /// <summary>
        /// Set by InitBlfConfigAndListLoading. BlfSearch and ConfigureFunctionKeysAsync read both
        /// lists without null checks, so they must not run before it.
        /// </summary>
        private List<string> _groupAccountIdsToSubscribe;
        private List<string> _userAccountIdsToSubscribe;
        /// <summary>
        /// Cache for GetInternalNumberAsync; an empty value means not yet found, so the lookup runs
        /// again.
        /// </summary>
        private string _internalNumber = string.Empty;
        /// <summary>
        /// Lower and upper bounds in seconds for the automatic placing delay;
        /// StartPlaceCallOneShotTimer replaces either one when it is zero.
        /// </summary>
        private int _placeCallIntervalMinSec = 5;
        private int _placeCallIntervalMaxSec = 30;
        /// <summary>
        /// One instance per client, drawn from by the timer callbacks, the auto-answer and hang-up
        /// delays, and the BLF account selection.
        /// </summary>
        private readonly Random _random = new ();
    }
}
