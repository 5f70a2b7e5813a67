using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CoreWCF;
using DynamicData;
using Moq;
using NUnit.Framework;
using ReactiveUI;
using Splat;

using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.AudioRecord;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.AutoProv;
using CYTEREN.Domain.Services.BusyLight;
using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.CallBackOnBusy;
using CYTEREN.Domain.Services.Call.ConferenceCall;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Capability;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Conference;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Module;
using CYTEREN.Domain.Services.Neon;
using CYTEREN.Domain.Services.Outlook;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.SipDevice;
using CYTEREN.Domain.Services.System;
using CYTEREN.Domain.Services.Tapi;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.UserIdLookup;
using CYTEREN.Domain.Services.Vip;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.Headsets;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.ImProvider;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Wcf;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Services;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Domain.WCF.Wcf;
using CYTEREN.Domain.WCF.Wcf.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The program's start: its services registered as the Bootstrapper (007, a WPF program that these tests cannot create)
    /// registers them in RegisterUciAndRestServices and RegisterDomainServices, in a resolver of their own, with a settings
    /// folder of the test; the login as LoginViewModel runs it, the add-in API as StartupController starts it, against the
    /// PBX stand-in.
    /// </summary>
    [TestFixture]
    [NonParallelizable]
    public class ProgramStartTests : PbxStandInTests
    {
        /// <summary>
        /// Also bounds each TryTake in NextCallEvent and each poll in WaitUntilAsync.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The locator that was current before the test; TearDown restores it so later tests do not
        /// resolve from this test's program resolver.
        /// </summary>
        private IDependencyResolver _testsResolver;
        /// <summary>
        /// Replaced on every Start, so it always refers to the latest program start.
        /// </summary>
        private ProgramResolver _resolver;
        /// <summary>
        /// One per test; it outlives every Start within that test and is deleted recursively in
        /// TearDown.
        /// </summary>
        private string _settingsFolder;

        [SetUp]
        public void StartProgram()
        {
            _testsResolver = Locator.GetLocator();
            // Yields a new, uniquely named folder under the system temp path, so tests never share
            // settings.
            _settingsFolder = Directory.CreateTempSubdirectory("cyteren-settings-").FullName;
            // Set before Start so that services created there resolve their settings under this
            // folder; on Windows, .NET does not read this variable for ApplicationData.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _settingsFolder); // the user's settings folder (ApplicationData) on Linux
            // Initialized before Start because Start constructs the SipService;
            // UnInitializeSipStack in TearDown pairs with this call.
            SipService.InitializeSipStack();
            Start();
        }

        [TearDown]
        public void EndProgram()
        {
            SipService.UnInitializeSipStack();
            Locator.SetLocator(_testsResolver);
            // Setting the variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(_settingsFolder, true);
        }

        [Test]
        public void WhatTheRegisteredServicesAskForIsRegisteredBeforeThem()
        {
            // Registered holds service types in the order they were registered. Resolving each one
            // returns the stored constant or runs the factory; the null-forgiving operator means a
            // type that resolves to null throws on the following line.
            var services = _resolver.Registered.Select(serviceType => Locator.Current.GetService(serviceType)).ToList();
            // Looks at every public constructor of each resolved instance and at its
            // interface-typed parameters. Each lookup goes through ProgramResolver.GetService,
            // which records any type in a CYTEREN namespace that returns null. Constants are built
            // inside Start while Recording is on, so whatever their constructors ask the Locator
            // for before it is registered has already been recorded as missing.
            foreach (var parameter in services.SelectMany(service => service!.GetType().GetConstructors()).SelectMany(constructor => constructor.GetParameters())
                         .Where(parameter => parameter.ParameterType.IsInterface))
            {
                Locator.Current.GetService(parameter.ParameterType);
            }

            // Missing may list a type more than once; Distinct makes a failure name each absent
            // type once.
            CollectionAssert.IsEmpty(_resolver.Missing.Distinct());
        }

        [Test]
        public async Task LoginWithTheSoftPhoneChosenRegistersTheSoftPhone()
        {
            Assert.AreEqual(ConnectionState.Connected, (await LogInAsync("alice", "alice", useSoftPhone: true)).State);

            await WaitUntilAsync(() => Pbx.State.Users.Single(user => user.Data.LoginId == "alice").SoftPhone != null);
        }

        [Test]
        public async Task ANewStartLogsInWithoutCredentialsAfterALoginAndNotAfterALogoutThatClearsThem()
        {
            // A login with credentials; the asserts after the next Start expect it to leave an
            // OAuth token cached.
            await LogInAsync("alice", "alice");

            // A second start: a new resolver and new service instances that share only the
            // settings folder with the first one.
            Start();
            Assert.IsTrue(Get<IAuthenticationService>().HasCachedOAuthToken());
            // An empty login id and a null password leave the connection settings without a
            // password, so only the cached token can let this login connect.
            Assert.AreEqual(ConnectionState.Connected, (await LogInAsync(string.Empty, null)).State);
            // After this logout and another Start, no token is cached and the same credential-less
            // login fails with UserDataInvalid.
            await Get<IAuthenticationService>().LogoutAsync(true, true);

            Start();
            Assert.IsFalse(Get<IAuthenticationService>().HasCachedOAuthToken());
            Assert.AreEqual(ConnectionStateCode.UserDataInvalid, (await LogInAsync(string.Empty, null)).Error);
        }

        [Test]
        public async Task TheOwnUserTheVipsAndAnAddressBookOpenedLaterAreThereOnceConnected()
        {
            var bob = Pbx.State.Users.Single(user => user.Data.LoginId == "bob").AccountId.ToString();
            // Written before Start, so the VipService created there meets a list that already
            // holds one entry.
            XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath("vips.xml"), new List<string> { bob }, "Vips");
            Start();
            // Replay(1), once connected, keeps the latest snapshot, so the FirstAsync after the
            // login still sees a list that was emitted while the login was running. Disposing the
            // connection at the end of the test stops the replay.
            var vips = Get<IVipService>().Connect().ToCollection().Replay(1);
            using var vipsConnection = vips.Connect();
            // Registered before the login, so the REST connected event cannot be raised before
            // anything is listening for it.
            var restConnected = new RestConnectedReceiver();
            Get<IEventService>().Register(restConnected);

            await LogInAsync("alice", "alice");

            // Read after LogInAsync has also applied the login permission, so the own user is
            // already loaded.
            Assert.AreEqual("Alice Example", Get<IOneHubMeService>().User?.Name);
            // Waits for exactly one VIP and checks that it is the one written to vips.xml.
            Assert.AreEqual(bob, (await vips.FirstAsync(details => details.Count == 1).Timeout(Timeout)).Single().Id);
            // The address book is opened only once REST has connected. IAddressBookService is
            // registered with a factory, so this Get creates a fresh instance at this moment.
            await restConnected.Connected.Task.WaitAsync(Timeout);
            var contacts = Get<IAddressBookService>().ConnectContacts().ToCollection();
            // Ends once at least one contact has arrived; a list that stays empty fails through
            // the Timeout.
            await contacts.FirstAsync(loaded => loaded.Count > 0).Timeout(Timeout);
        }

        [Test]
        public async Task AddInSearchAndCallsAreAnsweredThroughTheHost()
        {
            // The add-in API is started after the login, so its search and telephony calls run on
            // a connected program.
            await LogInAsync("alice", "alice");
            var (connectionApi, callEvents) = StartAddInApi();

            // Single requires that the search for "Bob" finds exactly one function key.
            var found = await ((ISearchApi)connectionApi).SearchFunctionKeys("Bob", false);
            Assert.AreEqual("202", found.FunctionKeys.Single().InternalPhone);

            ((ITelephonyApi)connectionApi).PlaceCallEx("202", UccPhoneNumberSource.IsUserInput);
            // Call events of other kinds that come first are taken and dropped until a
            // UccNewCallEvent arrives.
            var call = NextCallEvent<UccNewCallEvent>(callEvents).CallEventParams;
            Assert.AreEqual("202", call.PeerNumber);
            await WaitUntilAsync(() => Pbx.State.Legs.ToList().Any(leg => leg.Owner.Data.LoginId == "bob"));
            Pbx.State.AnswerCall(Pbx.State.Legs.ToList().Single(leg => leg.Owner.Data.LoginId == "bob").Call.getId());
            // Consumes state changes until the call is connected; each step waits up to Timeout,
            // so the loop ends in a TimeoutException if events stop coming.
            while (NextCallEvent<UccCallStateChangedEvent>(callEvents).CallEventParams.CallState != UccCallState.CallStateConnected)
            {
            }

            ((ITelephonyApi)connectionApi).HangupCall(call.UciCallId);
            // The removal must name the same UCI call id that the new-call event reported.
            Assert.AreEqual(call.UciCallId, NextCallEvent<UccCallRemovedEvent>(callEvents).CallId);
            // Stops the host that StartAddInApi started, which this test depends on for its
            // events.
            Get<IWcfService>().StopWcfService();
        }

        [Test]
        public void CallStatesOfConferenceMembersReachTheAddIn()
        {
            // No login here: the telephony API receives a mocked phone service whose Connect
            // returns the stream of the test's own cache, so adding groups to the cache feeds it
            // directly.
            var (connectionApi, callEvents) = StartAddInApi();
            var callGroups = new SourceCache<CallGroup, string>(callGroup => callGroup.CallGroupId);
            using var telephonyApi = new WcfTelephonyApi(connectionApi, Get<IEventService>(), Mock.Of<IPhoneService>(phone => phone.Connect() == callGroups.Connect()));

            // Groups are added in this order, and the events are expected in the same order:
            // TALKING is reported as CallStateConnected, CALLING as CallStateRingback.
            callGroups.AddOrUpdate(new CallGroup(ConferenceMember("talking", CallState.TALKING)));
            callGroups.AddOrUpdate(new CallGroup(ConferenceMember("calling", CallState.CALLING)));

            Assert.AreEqual(UccCallState.CallStateConnected, NextCallEvent<UccNewCallEvent>(callEvents).CallEventParams.CallState);
            Assert.AreEqual(UccCallState.CallStateRingback, NextCallEvent<UccNewCallEvent>(callEvents).CallEventParams.CallState);
            Get<IWcfService>().StopWcfService();
        }

        /// <summary>
        /// Resolves from the current Locator, which is the resolver of the latest Start. While
        /// Recording is on, a miss on a CYTEREN type is also noted in Missing.
        /// </summary>
        private static T Get<T>() => Locator.Current.GetService<T>()!;

        /// <summary>The add-in API as StartupController.StartWcfService starts it, with an add-in that listens to its call events.</summary>
        private static (WcfConnectionApi ConnectionApi, BlockingCollection<UccEventBase> CallEvents) StartAddInApi()
        {
            // The host is built from the API's EventQueue and the API itself, then handed to the
            // registered IWcfService, the same instance the tests later stop.
            var connectionApi = new WcfConnectionApi(false);
            Get<IWcfService>().StartWcfService(new ServiceHost(connectionApi.EventQueue, connectionApi), connectionApi);
            // Unbounded; the mocked callback appends each event it is sent, so NextCallEvent reads
            // them in arrival order.
            var callEvents = new BlockingCollection<UccEventBase>();
            var addIn = new Mock<IEventCallback>();
            addIn.Setup(callback => callback.OnUccEvent(It.IsAny<UccEventBase>())).Callback<UccEventBase>(callEvents.Add);
            // Made current just before RegisterCallback, which runs on the same thread, with the
            // mocked add-in as the context's argument.
            OperationContext.Current = new OperationContext(addIn.Object);
            ((IConnectionApi)connectionApi).RegisterCallback((int)UccEventTypeFilter.UccCallEvents);
            return (connectionApi, callEvents);
        }

        private static ConferenceCall ConferenceMember(string callId, CallState callState)
        {
            // A bare conference member of the UCI types; only its id, room and state are set, and
            // both members share the room "room".
            var conferenceCall = new ConferenceCall();
            conferenceCall.setId(callId);
            conferenceCall.setRoomId("room");
            conferenceCall.setState(callState);
            return conferenceCall;
        }

        private static T NextCallEvent<T>(BlockingCollection<UccEventBase> callEvents) where T : UccEventBase
        {
            // Each TryTake waits up to Timeout for the next event, and events of other types are
            // dropped for good. For example, with [StateChanged, NewCall] queued, asking for
            // UccNewCallEvent discards StateChanged and returns NewCall.
            while (callEvents.TryTake(out var callEvent, Timeout))
            {
                if (callEvent is T expected)
                {
                    return expected;
                }
            }

            // Reached when a take times out, that is, when no event at all arrived within Timeout.
            throw new TimeoutException($"No {typeof(T).Name}");
        }

        /// <summary>
        /// Checks the condition every 100 ms, starting 100 ms after the call, and fails with a
        /// TimeoutException after Timeout.
        /// </summary>
        private static async Task WaitUntilAsync(Func<bool> condition) =>
            await Observable.Interval(TimeSpan.FromMilliseconds(100)).FirstAsync(_ => condition()).Timeout(Timeout);

        /// <summary>A start of the program: a new resolver with the program's services.</summary>
        private void Start()
        {
            // InitializeSplat and InitializeReactiveUI register the libraries' own services while
            // Recording is still off, so these do not count as the program's registrations.
            _resolver = new ProgramResolver();
            _resolver.InitializeSplat();
            _resolver.InitializeReactiveUI();
            // Set before any service is built, so constructors that ask the Locator see this
            // resolver.
            Locator.SetLocator(_resolver);
            // From here on every registration is listed, and every null lookup of a CYTEREN type
            // is noted.
            _resolver.Recording = true;
            RegisterUciRestAndDomainServices(_resolver);
        }

        /// <summary>
        /// The login as LoginViewModel runs it: the soft phone chosen (PreparePhoneSettingsAsync), the connection settings of
        /// CreateConnectionSettings, the login, then the login permission that makes the services count as connected.
        /// </summary>
        private async Task<ConnectionStatus> LogInAsync(string loginId, string password, bool useSoftPhone = false)
        {
            // The soft phone choice is set before the login, so the login runs with it.
            await Get<IPhoneService>().SetUseSoftPhoneAsync(useSoftPhone);
            var connectionSettings = new ConnectionSettings(Guid.NewGuid().ToString(), PbxHost) { LoginId = loginId, UciPort = Pbx.Port };
            // A null password leaves Password unset, which makes this a credential-less login; an
            // empty string would still be encrypted and set.
            if (password is not null)
            {
                connectionSettings.Password = PasswordEncryption.StringToSecureString(password);
            }

            var connectionStatus = await Get<IAuthenticationService>().LoginAsync(connectionSettings, false, false);
            if (connectionStatus.State == ConnectionState.Connected)
            {
                // Only a connected login is followed by the permission query to the Me service,
                // whose result goes to the connection service.
                Get<IOneHubConnectionService>().UpdateHasGrpcPermission(await Get<IOneHubMeService>().HasLoginPermissionAsync());
            }

            return connectionStatus;
        }

        /// <summary>What Bootstrapper.RegisterUciAndRestServices and RegisterDomainServices register, in their order, the settings at their defaults.</summary>
        private static void RegisterUciRestAndDomainServices(IMutableDependencyResolver resolver)
        {
            // Order matters: each constant is built at its RegisterConstant call, so a constructor
            // can only find services that were registered above it.
            resolver.RegisterConstant<IEventService>(new EventService(new List<EventType> { EventType.UciConnectionStateEvent, EventType.RestConnectionStateEvent }));
            resolver.RegisterConstant<IRestLoginService>(new RestLoginService());
            resolver.RegisterConstant<IRestPhoneNumbersService>(new RestPhoneNumbersService());
            resolver.RegisterConstant<IRestUsersService>(new RestUsersService());
            resolver.RegisterConstant<IRestContactsService>(new RestContactsService());
            resolver.RegisterConstant<IRestNeonService>(new RestNeonService());
            resolver.RegisterConstant<IRestFunctionKeysService>(new RestFunctionKeysService());
            resolver.RegisterConstant<IRestCallsService>(new RestCallsService());
            resolver.RegisterConstant<IRestConferencesService>(new RestConferencesService());
            resolver.RegisterConstant<IPhoneNumberConverterService>(new PhoneNumberConverterService(false));
            resolver.RegisterConstant<IUciConnectionService>(new UciConnectionService());
            resolver.RegisterConstant<IUciAccountService>(new UciAccountService());
            resolver.RegisterConstant<IUciUserStateService>(new UciUserStateService());
            resolver.RegisterConstant<IUciPhoneService>(new UciPhoneService());
            resolver.RegisterConstant<IUciCallService>(new UciCallService());
            resolver.RegisterConstant<IUciConferenceService>(new UciConferenceService());
            resolver.RegisterConstant<IUciCallCompletionBusySubscriberService>(new UciCallCompletionBusySubscriberService());
            // The conditional's type is IUciFunctionKeyService, since the concrete class converts
            // to it, so both branches are registered under that interface.
            resolver.RegisterConstant(OperatingSystem.IsWindows() ? new UciFunctionKeyService() : Mock.Of<IUciFunctionKeyService>()); // WPF images: Windows only
            resolver.RegisterConstant<IUciGroupService>(new UciGroupService());
            resolver.RegisterConstant<IUciModuleService>(new UciModuleService());
            resolver.RegisterConstant<IUciQueueService>(new UciQueueService());
            resolver.RegisterConstant<IUciRedirectService>(new UciRedirectService());
            resolver.RegisterConstant<IUciFmcPhoneService>(new UciFmcPhoneService());
            resolver.RegisterConstant<IUciCallListService>(new UciCallListService());
            resolver.RegisterConstant<IUciVoicemailListService>(new UciVoicemailListService());
            resolver.RegisterConstant<IUciMonitorListService>(new UciMonitorListService());
            resolver.RegisterConstant<IUciFaxListService>(new UciFaxListService());
            resolver.RegisterConstant<IUciFaxService>(new UciFaxService());
            resolver.RegisterConstant<IUciServicesService>(new UciServicesService());
            resolver.RegisterConstant<ICertificateValidationService>(new CertificateValidationService(true));
            resolver.RegisterConstant<IHttpClientFactoryService>(new HttpClientFactoryService());
            resolver.RegisterConstant<IAuthenticationService>(new AuthenticationService());
            resolver.RegisterConstant<IOneHubSystemProbeService>(new OneHubSystemProbeService());
            resolver.RegisterConstant<IOneHubConnectionService>(new OneHubConnectionService());
            resolver.RegisterConstant<IOneHubCapabilityService>(new OneHubCapabilityService());
            resolver.RegisterConstant<IOneHubUserIdLookupService>(new OneHubUserIdLookupService());
            resolver.RegisterConstant<IOneHubUserService>(new OneHubUserService());
            resolver.RegisterConstant<IOneHubSystemService>(new OneHubSystemService());
            resolver.RegisterConstant<IOneHubMeService>(new OneHubMeService());
            resolver.RegisterConstant<IOneHubModuleService>(new OneHubModuleService());
            resolver.RegisterConstant<IOneHubGroupService>(new OneHubGroupService());
            resolver.RegisterConstant<IOneHubQueueService>(new OneHubQueueService());
            resolver.RegisterConstant<IOneHubRedirectService>(new OneHubRedirectService());
            resolver.RegisterConstant<IOneHubFmcPhoneService>(new OneHubFmcPhoneService());
            resolver.RegisterConstant<IOneHubConferenceService>(new OneHubConferenceService());
            resolver.RegisterConstant<IOneHubChatService>(new OneHubChatService());
            resolver.RegisterConstant<IOneHubFavoriteService>(new OneHubFavoriteService());
            resolver.RegisterConstant<IOneHubPresenceService>(new OneHubPresenceService());
            resolver.RegisterConstant<IOneHubContactService>(new OneHubContactService());
            resolver.RegisterConstant<IOneHubNeonService>(new OneHubNeonService());
            resolver.RegisterConstant<IOneHubJournalService>(new OneHubJournalService());
            resolver.RegisterConstant<IOneHubFaxService>(new OneHubFaxService());
            resolver.RegisterConstant<IOneHubSipDeviceService>(new OneHubSipDeviceService());
            resolver.RegisterConstant<IOutlookService>(new OutlookService());
            resolver.RegisterConstant<IOneHubAudioRecordService>(new OneHubAudioRecordService());
            resolver.RegisterConstant<IOneHubVoicemailService>(new OneHubVoicemailService());
            resolver.RegisterConstant<IOneHubCallService>(new OneHubCallService());
            resolver.RegisterConstant<IOneHubConferenceCallService>(new OneHubConferenceCallService());
            resolver.RegisterConstant<IOneHubCallBackOnBusyService>(new OneHubCallBackOnBusyService());
            resolver.RegisterConstant<IOneHubTranscriptionService>(new OneHubTranscriptionService());
            resolver.RegisterConstant<IOneHubSummaryTaskService>(new OneHubSummaryTaskService());
            resolver.RegisterConstant<IOneHubTranscriptionSessionService>(new OneHubTranscriptionSessionService());
            resolver.RegisterConstant<IEntityDetailsFactory>(new EntityDetailsFactory());
            resolver.RegisterConstant<IVipService>(new VipService());
            resolver.RegisterConstant<IHeadsetService>(new HeadsetService());
            resolver.RegisterConstant<IBusyLightService>(new BusyLightService());
            resolver.RegisterConstant<IAudioDeviceService>(new AudioDeviceService());
            resolver.RegisterConstant<IRingerService>(new RingerService());
            resolver.RegisterConstant<ISipService>(new SipService());
            resolver.RegisterConstant<IPhoneService>(new PhoneService());
            resolver.RegisterConstant<ITapiService>(new TapiService("6C098B3E-AEA0-470F-81C5-9FBC53AD0FB0", "CYTEREN"));
            resolver.RegisterConstant<IChatService>(new ChatService());
            // Same pattern as the function key service: both branches are registered under
            // IImProviderService.
            resolver.RegisterConstant(OperatingSystem.IsWindows() ? new ImProviderService(string.Empty, string.Empty) : Mock.Of<IImProviderService>()); // COM: Windows only
            // Factory registrations: no instance is built here, and each resolve creates a new
            // one, so these constructors run only when the services are first resolved.
            resolver.Register<IConferencesService>(() => new ConferencesService());
            resolver.Register<ICallListService>(() => new CallListService());
            resolver.Register<IVoicemailService>(() => new VoicemailService());
            resolver.Register<IAudioRecordService>(() => new AudioRecordService());
            resolver.Register<IFaxListService>(() => new FaxListService());
            resolver.Register<IAddressBookService>(() => new AddressBookService());
            resolver.RegisterConstant<INeonService>(
                new NeonService(string.Empty));
            resolver.RegisterConstant<IUpdateService>(
                new UpdateService(false, string.Empty, string.Empty));
            resolver.RegisterConstant<IAudioPlayerService>(new AudioPlayerService());
            resolver.RegisterConstant<INotificationPlayerService>(new NotificationPlayerService());
            resolver.RegisterConstant<IFaxReporterService>(new FaxReporterService());
            resolver.RegisterConstant<IFaxQueueService>(new FaxQueueService());
            resolver.RegisterConstant<IAutoProvService>(new AutoProvService());
            resolver.RegisterConstant<IChatStatusPresetsService>(new ChatStatusPresetsService());
            // A single instance, so StartAddInApi and the tests that stop the host use the same
            // service.
            resolver.RegisterConstant<IWcfService>(new WcfService());
            resolver.RegisterConstant<IContactResolverService>(new ContactResolverService());
            resolver.Register<ISearchService>(() => new SearchService());
            // The same SearchService class under a second interface of the same name; each lookup
            // builds a separate instance.
            resolver.Register<CYTEREN.Domain.Services.Various.Interfaces.ISearchService>(() => new SearchService());
            resolver.Register<IWebViewUriBuilder>(() => new WebViewUriBuilder());
        }

        /// <summary>The program's resolver: notes the services the program registers and those asked for that were not registered.</summary>
        private sealed class ProgramResolver : IDependencyResolver
        {
            /// <summary>
            /// Every call is passed to Splat's resolver; this class only adds the bookkeeping
            /// below.
            /// </summary>
            private readonly ModernDependencyResolver _resolver = new();

            /// <summary>
            /// Turned on in Start only after the libraries have been initialized.
            /// </summary>
            public bool Recording { get; set; }

            /// <summary>
            /// Splat's RegisterConstant and Register both arrive here, so the list holds every
            /// service type in registration order, repeats included.
            /// </summary>
            public List<Type> Registered { get; } = new();

            /// <summary>
            /// A thread-safe bag, because services may resolve from other threads; it keeps
            /// repeats, which the test removes with Distinct.
            /// </summary>
            public ConcurrentBag<string> Missing { get; } = new();

            public object GetService(Type serviceType, string contract = null)
            {
                var service = _resolver.GetService(serviceType, contract);
                // Only null results are noted, only while Recording, and only for types whose
                // namespace starts with "CYTEREN", so misses on library types stay out of Missing.
                if (service is null && Recording && serviceType?.Namespace?.StartsWith("CYTEREN") == true)
                {
                    Missing.Add(serviceType.FullName);
                }

                return service;
            }

            /// <summary>
            /// Lookups of lists are not recorded; only GetService counts toward Missing.
            /// </summary>
            public IEnumerable<object> GetServices(Type serviceType, string contract = null) => _resolver.GetServices(serviceType, contract);

            public bool HasRegistration(Type serviceType, string contract = null) => _resolver.HasRegistration(serviceType, contract);

            /// <summary>
            /// Recorded before the registration is passed on; registering a type twice lists it
            /// twice.
            /// </summary>
            public void Register(Func<object> factory, Type serviceType, string contract = null)
            {
                if (Recording)
                {
                    Registered.Add(serviceType);
                }

                _resolver.Register(factory, serviceType, contract);
            }

            public void UnregisterCurrent(Type serviceType, string contract = null) => _resolver.UnregisterCurrent(serviceType, contract);

            public void UnregisterAll(Type serviceType, string contract = null) => _resolver.UnregisterAll(serviceType, contract);

            public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback) =>
                _resolver.ServiceRegistrationCallback(serviceType, contract, callback);

            public void Dispose() => _resolver.Dispose();
        }

        /// <summary>Hears when the REST login connected.</summary>
        private sealed class RestConnectedReceiver : IEventReceiver
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting test from continuing inline on the
            /// thread that delivers the event.
            /// </summary>
            public TaskCompletionSource Connected { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

            /// <summary>
            /// Restricts delivery to REST connection state events, which is what the cast in
            /// OnEventReceived relies on.
            /// </summary>
            public List<EventType> EventTypes { get; } = new() { EventType.RestConnectionStateEvent };

            public Task OnEventReceived(EventBase eventBase)
            {
                // TrySetResult ignores every connected event after the first, and a disconnected
                // event leaves the task pending.
                if (((RestConnectionStateEvent)eventBase).RestConnected)
                {
                    Connected.TrySetResult();
                }

                return Task.CompletedTask;
            }

            /// <summary>
            /// The receiver holds only the completion source, so there is nothing to clear.
            /// </summary>
            public void CleanUpData(bool userChanged)
            {
            }
        }
    }
}
