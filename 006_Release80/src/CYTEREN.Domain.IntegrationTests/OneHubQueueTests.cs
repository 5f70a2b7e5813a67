/*
 * Drives the newer OneHub services end to end against the in-process PBX of the base fixture. Each
 * test logs users in by login id and builds a newer service over that user's older UCI or REST
 * services. It acts through that service and then checks what another service or user observes,
 * what Pbx.State records, or both. LoginAsync gives every user an own EventService and returns
 * only once the queue, redirect and phone services report connected and REST returns the own user,
 * so tests may act at once. Waits on observables and on PBX legs share the ten-second Timeout, and
 * FindLeg and WaitForLeg read legs under a lock on Pbx.State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

using DynamicData;

using NUnit.Framework;

using PbxStandIn;

using Splat;

using de.cyteren.integration.uci.java.v30.values;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Common.Utils;
using CYTEREN.Domain.Services.Conference;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Utils;

using IO.Swagger.Model;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Queues, redirects, FMC phones, managed conferences, chat and presence between users of the PBX stand-in, through the newer services
    /// as the program joins them to the older UCI and REST services.
    /// </summary>
    [TestFixture]
    public class OneHubQueueTests : PbxStandInTests
    {
        /// <summary>
        /// Bound for each wait in the fixture: observable waits fail with a TimeoutException, while
        /// SpinUntil-based waits return false and fail the surrounding Assert.IsTrue.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Test]
        public async Task AgentGrabsWaitingQueueCall()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            var queueService = new OneHubQueueService(bob.Queue, bob.Phone);
            // Waits until queue 900's agent list contains the entry named Bob Example; it is taken
            // before the call exists because the same object is later checked for the call it
            // holds.
            var agent = await queueService.ConnectQueueAgents("900").ToCollection()
                .Select(agents => agents.FirstOrDefault(a => a.Name == "Bob Example")).FirstAsync(a => a != null).Timeout(Timeout);
            // Single fails unless exactly one queue is known to the service, and the queue id used
            // below comes from that entry.
            var queue = queueService.GetQueues().Single();
            Assert.AreEqual("Hotline", queue.Name);
            // The converter needs the area code from the line configuration before it can complete
            // the dialled number, so the test waits until it reads 221.
            Assert.IsTrue(SpinWait.SpinUntil(() => alice.Converter.AreaCode == "221", Timeout), "no line configuration");

            // dialled as the program dials: the converter makes "290", which it does not know as internal, +49221290
            await alice.Calls.PlaceCallWithPhoneAsync(alice.Converter.CleanAndFixDialString("290", PhoneNumberSource.DialIn), "SIP/201");

            // Waits for a call of this queue in the CallWaiting state; the number and position
            // checks below apply to that entry before any agent takes it.
            var waiting = await queueService.ConnectQueueCalls(queue.Id).ToCollection()
                .Select(calls => calls.FirstOrDefault(c => c.QueueCallState == OneHubQueueCallState.CallWaiting))
                .FirstAsync(call => call != null).Timeout(Timeout);
            // Number 201 is alice's device SIP/201, and position 1 means the call is first in
            // line.
            Assert.AreEqual("201", waiting.Number);
            Assert.AreEqual(1, waiting.Position);
            // The queue statistics must also count exactly one caller before the grab.
            await queueService.GetQueueStatistics(queue.Id).CallersInQueueChanged.FirstAsync(callers => callers == 1).Timeout(Timeout);

            // Takes the waiting call by queue id and call id as bob, whose phone service the queue
            // service was built with.
            await queueService.GrabQueueCallAsync(queue.Id, waiting.CallId);

            // The same waiting object must move to CallConnected, so the test relies on the
            // service updating that entry in place.
            await waiting.QueueCallStateChanged.FirstAsync(state => state == OneHubQueueCallState.CallConnected).Timeout(Timeout);
            // The agent's current call must be that very instance, checked with AreSame rather
            // than equality.
            Assert.AreSame(waiting, await agent.UciQueueCallChanged.FirstAsync(call => call != null).Timeout(Timeout));
            // On the PBX side, a connected leg owned by bob must exist.
            Assert.IsTrue(Pbx.State.Legs.Any(leg => leg.Owner.Data.LoginId == "bob" && leg.Call.getState() == CallState.CONNECTED));
        }

        [Test]
        public async Task QueueCallsReachTheListShownBeforeTheAgentsConnectionCameBack()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            // Replay(1) keeps the latest call list, and Connect subscribes now, before the logout,
            // so the test checks that this earlier subscription still receives calls after the
            // reconnect.
            var queueCalls = new OneHubQueueService(bob.Queue, bob.Phone).ConnectQueueCalls("900").ToCollection().Replay(1);
            using var shown = queueCalls.Connect();

            // Logs bob's connection out and waits for the logged-out state before logging in again
            // on the same connection service.
            bob.Connection.Logout(false);
            Assert.IsTrue(await bob.Connection.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedOut, Timeout));
            // LogInAsync from the base fixture reuses bob's existing connection, unlike LoginAsync
            // below, which builds new services.
            await LogInAsync(bob.Connection, "bob", Timeout);
            // The queue service must report connected again before the call is placed.
            await bob.Queue.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            Assert.IsTrue(SpinWait.SpinUntil(() => alice.Converter.AreaCode == "221", Timeout), "no line configuration");
            await alice.Calls.PlaceCallWithPhoneAsync(alice.Converter.CleanAndFixDialString("290", PhoneNumberSource.DialIn), "SIP/201");

            // The list subscribed before the logout must show alice's call by its number 201.
            await queueCalls.FirstAsync(calls => calls.Any(call => call.Number == "201")).Timeout(Timeout);
        }

        [Test]
        public async Task AgentLogsOnAndPausesAtTheQueueAsAnotherAgentSees()
        {
            var bob = await LoginAsync("bob");
            var charlie = await LoginAsync("charlie");
            // bob's group view is built over his own connection and events and is used for the
            // log-on.
            var bobsGroups = new OneHubGroupService(new UciGroupService(bob.Connection, bob.Events));
            // The agent entry comes from charlie's queue service, so the checks show what another
            // agent sees of bob.
            var bobInTheQueue = await new OneHubQueueService(charlie.Queue, charlie.Phone).ConnectQueueAgents("900").ToCollection()
                .Select(agents => agents.FirstOrDefault(a => a.Name == "Bob Example")).FirstAsync(a => a != null).Timeout(Timeout);
            // bob starts logged off the queue, so the later change to true comes from the log-on.
            Assert.IsFalse(bobInTheQueue.IsLoggedOn);
            // Group 900 shares its id and the name Hotline with the queue; logging on to this
            // group is what must change the queue agent's state.
            var hotline = await bobsGroups.Connect().ToCollection().Select(groups => groups.FirstOrDefault(g => g.Id == "900"))
                .FirstAsync(g => g != null).Timeout(Timeout);
            Assert.AreEqual("Hotline", hotline.Name);

            await bobsGroups.LogOnAsync("900");

            // charlie's entry for bob must turn logged on.
            await bobInTheQueue.LoggedInChanged.FirstAsync(isLoggedOn => isLoggedOn).Timeout(Timeout);
            var bobsUserStates = new UciUserStateService(bob.Connection, bob.Events);
            var charliesUserStates = new UciUserStateService(charlie.Connection, charlie.Events);
            // Both user-state services must be connected before presence is subscribed or changed,
            // and the two waits run together.
            await Task.WhenAll(bobsUserStates.IsConnected.FirstAsync(c => c).Timeout(Timeout).ToTask(),
                charliesUserStates.IsConnected.FirstAsync(c => c).Timeout(Timeout).ToTask());
            // charlie subscribes to the presence of user id 2, which the conference tests below
            // give to Bob Example.
            var bobsPresence = await new OneHubPresenceService(charliesUserStates).SubscribeUserPresenceStateAsync("2");
            Assert.AreEqual(OneHubTelephonyState.Available, bobsPresence.TelephonyState);

            // bob switches on do not disturb through his own user states; while he is logged on to
            // the queue, charlie is expected to see the telephony state Break.
            await new OneHubMeService(uciUserStateService: bobsUserStates).SetDoNotDisturbAsync(true);

            await bobsPresence.TelephonyStateChanged.FirstAsync(state => state == OneHubTelephonyState.Break).Timeout(Timeout);
        }

        [Test]
        public async Task QueueCallsAreInTheAgentsQueueListLostOrSuccessful()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            var uciCallListService = new UciCallListService(bob.Connection, bob.Events);
            // bob's UCI services are registered as constants in Splat's global locator before the
            // CallListService below is created with no arguments.
            Locator.CurrentMutable.RegisterConstant<IEventService>(bob.Events);
            Locator.CurrentMutable.RegisterConstant<IUciConnectionService>(bob.Connection);
            Locator.CurrentMutable.RegisterConstant<IUciCallListService>(uciCallListService);
            Locator.CurrentMutable.RegisterConstant<IUciGroupService>(new UciGroupService(bob.Connection, bob.Events));
            // The call-list service must be connected before the two calls are made.
            await uciCallListService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            var queueService = new OneHubQueueService(bob.Queue, bob.Phone);
            // Replay(1).AutoConnect() subscribes at the first await and replays the latest list to
            // the second, so the second wait also sees changes that arrived in between.
            var queueCalls = queueService.ConnectQueueCalls("900").ToCollection().Replay(1).AutoConnect();

            // The first call is hung up while it is still queued, so it is expected among the lost
            // calls.
            var lost = await alice.Calls.PlaceCallWithPhoneAsync("290", "SIP/201");
            await queueCalls.FirstAsync(calls => calls.Any(c => c.CallId == lost)).Timeout(Timeout);
            await alice.Calls.HangupCallAsync(lost);
            // The second call is grabbed by bob and connected before it is hung up, so it is
            // expected among the successful calls.
            var successful = await alice.Calls.PlaceCallWithPhoneAsync("290", "SIP/201");
            await queueCalls.FirstAsync(calls => calls.Any(c => c.CallId == successful)).Timeout(Timeout);
            await queueService.GrabQueueCallAsync("900", successful);
            // Waits for bob's connected leg, so the hang-up ends a connected call.
            WaitForLeg("bob", CallState.CONNECTED);
            await alice.Calls.HangupCallAsync(successful);

            // For each folder, a new list is loaded with today's entries of group 900, with clear:
            // true emptying it first; Single demands exactly one entry per folder, the first call
            // in lost and the second in successful, both from 201.
            foreach (var callFolder in new[] { CallFolder.LostCalls, CallFolder.SuccessfulCalls })
            {
                using var queueList = new CallListService();
                queueList.Load(new CallListFilter(callFolder, TimeFilter.Today, new GroupFilter("900")), clear: true);
                var entry = (await queueList.Connect().ToCollection().FirstAsync(entries => entries.Count > 0).Timeout(Timeout)).Single();
                // The folder name is the failure message, telling which folder failed.
                Assert.AreEqual("201", entry.RemoteParticipant.Number, callFolder.ToString());
            }
        }

        [Test]
        public async Task AwaySetInTheChatIsSeenByAnotherUser()
        {
            var alice = await LoginAsync("alice");
            var bob = await LoginAsync("bob");
            // alice's chat must be logged in before her presence is set.
            await alice.Chat.IsLoggedInChanged.FirstAsync(isLoggedIn => isLoggedIn).Timeout(Timeout);
            var bobsUserStates = new UciUserStateService(bob.Connection, bob.Events);
            await bobsUserStates.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            // bob subscribes to user id 1, which the conference tests give to Alice Example, and
            // her chat state starts Available.
            var alicesPresence = await new OneHubPresenceService(bobsUserStates).SubscribeUserPresenceStateAsync("1");
            Assert.AreEqual(OneHubChatState.Available, alicesPresence.ChatState);

            // Away is set through the chat and must show up as the chat state of the subscription.
            await alice.Chat.SetOwnPresenceAsync(XmppPresenceState.Away, null);

            await alicesPresence.ChatStateChanged.FirstAsync(chatState => chatState == OneHubChatState.Away).Timeout(Timeout);
        }

        [Test]
        public async Task RedirectSwitchedOnReachesThePbx()
        {
            var bob = await LoginAsync("bob");
            // RedirectAlways gets target 203 and a 15-second time before it is enabled, and the
            // returned redirect must carry that target.
            var always = await SwitchOnRedirectAsync(bob, OneHubRedirectType.RedirectAlways,
                (redirectService, redirect) => redirectService.UpdateRedirectAsync(redirect.RedirectId, "203", TimeSpan.FromSeconds(15)));

            Assert.AreEqual("203", always.RedirectTarget.PhoneNumber);
            // On the PBX, bob's only ALWAYS setting must be enabled with destination 203.
            var setting = Pbx.State.FindUser("bob").Redirects.Single(r => r.getType() == RedirectSettingType.ALWAYS);
            Assert.IsTrue(setting.isEnabled());
            Assert.AreEqual("203", setting.getDestination());
        }

        [Test]
        public async Task BusyRedirectTakesTheCallWhileTheUserHasOne()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            await SwitchOnRedirectAsync(bob, OneHubRedirectType.Dynamic,
                (redirectService, redirect) => redirectService.UpdateRedirectAsync(redirect.RedirectId, "203", TimeSpan.Zero));
            // bob calls alice from SIP/202 and the test waits until her leg rings, so bob already
            // has a call when alice calls him.
            await bob.Calls.PlaceCallWithPhoneAsync("201", "SIP/202");
            WaitForLeg("alice", CallState.RINGING);

            await alice.Calls.PlaceCallWithPhoneAsync("202", "SIP/201");

            // The call must ring at charlie with 202 as forwarder caller id, so it went through
            // bob's redirect.
            Assert.AreEqual("202", WaitForLeg("charlie", CallState.RINGING).Call.getForwarderCallerIdNumber());
        }

        [Test]
        public async Task NoAnswerRedirectTakesTheCallAfterItsDelay()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            await SwitchOnRedirectAsync(bob, OneHubRedirectType.NoAnswer,
                (redirectService, redirect) => redirectService.UpdateRedirectAsync(redirect.RedirectId, "203", TimeSpan.FromSeconds(1)));

            await alice.Calls.PlaceCallWithPhoneAsync("202", "SIP/201");
            // bob's leg must ring first, and its start time is the base for the delay check.
            var ringing = WaitForLeg("bob", CallState.RINGING);

            var redirected = WaitForLeg("charlie", CallState.RINGING);
            // charlie's leg must start at least one second after bob's: bob ringing at t and
            // charlie at t plus 1.2 s passes, while t plus 0.5 s fails; bob's ringing leg must
            // then be gone.
            Assert.GreaterOrEqual(redirected.Started - ringing.Started, TimeSpan.FromSeconds(1));
            Assert.IsNull(FindLeg("bob", CallState.RINGING));
        }

        [Test]
        public async Task MailboxRedirectLetsTheCallerLeaveAVoicemail()
        {
            var bob = await LoginAsync("bob");
            var alice = await LoginAsync("alice");
            // The target is the redirect's only mailbox, as Single requires, so the call goes to
            // voicemail rather than to a number.
            await SwitchOnRedirectAsync(bob, OneHubRedirectType.RedirectAlways, (redirectService, redirect) =>
                redirectService.UpdateRedirectAsync(redirect.RedirectId, redirect.Mailboxes.Single(), TimeSpan.Zero));

            var callId = await alice.Calls.PlaceCallWithPhoneAsync("202", "SIP/201");

            // bob's leg must reach VOICEMAIL_LINKED, and alice hangs up before the stored
            // voicemail is read.
            WaitForLeg("bob", CallState.VOICEMAIL_LINKED);
            await alice.Calls.HangupCallAsync(callId);
            // Reads the PBX voicemails under the same lock FindLeg takes; exactly one voicemail
            // with caller number 201 is expected.
            lock (Pbx.State)
            {
                Assert.AreEqual("201", Pbx.State.FindUser("bob").Voicemails.Single().getCallerNumber());
            }
        }
        [Test]
        public async Task FmcPhoneCreatedAndActivated()
        {
            var bob = await LoginAsync("bob");
            var fmcPhoneService = new OneHubFmcPhoneService(bob.FmcPhones);
            // A Monday schedule from 8:00 to 17:00, passed at creation and expected back from the
            // service.
            var schedule = new OneHubFmcPhoneSchedule
            {
                Weekdays = new List<OneHubDayOfWeek> { OneHubDayOfWeek.Monday }, From = TimeSpan.FromHours(8), To = TimeSpan.FromHours(17)
            };

            await fmcPhoneService.CreateFmcPhoneAsync("01705550199", 5, false, false, new List<OneHubFmcPhoneSchedule> { schedule });
            // The created phone is read back, where Single fails unless it is the only one, and
            // its id is then used to enable it.
            var fmcPhone = (await fmcPhoneService.GetFmcPhonesAsync()).Single();
            await fmcPhoneService.EnableFmcPhoneAsync(fmcPhone.Id);

            // The PBX must hold one FMC phone for bob that is active and has the created number.
            var pbxPhone = Pbx.State.FindUser("bob").FmcPhones.Single();
            Assert.IsTrue(pbxPhone.isActive());
            Assert.AreEqual("01705550199", pbxPhone.getNumber());
            // Read back from the service, the stored schedule must keep the weekday list and the
            // end time.
            var stored = (await fmcPhoneService.GetFmcPhonesAsync()).Single().FmcPhoneSchedules.Single();
            CollectionAssert.AreEqual(schedule.Weekdays, stored.Weekdays);
            Assert.AreEqual(schedule.To, stored.To);
        }

        [Test]
        public async Task ManagedConferenceCreatedAndListed()
        {
            var bob = await LoginAsync("bob");
            // The fifth argument marks the moderator and the sixth marks call on start, as the
            // assertions below read them; bob is moderator and charlie the only other participant.
            var participants = new List<OneHubConferenceParticipant>
            {
                new("2", "2", "Bob Example", "202", true, false, "bob@example.org"),
                new("3", "3", "Charlie Example", "203", false, true, "charlie@example.org")
            };
            // The start is one hour ahead, and the listed conference is expected in the Waiting
            // state.
            var startTime = DateTime.Now.AddHours(1);

            await new OneHubConferenceService(bob.Conferences, bob.Users)
                .CreateConferenceAsync("Planning", startTime, OneHubRecurrence.OneTimeEvent, participants);
            // The conference is read back through a separate ConferencesService, which must be
            // loaded before its list is taken.
            var conferencesService = new ConferencesService(bob.Conferences, bob.Users);
            await conferencesService.LoadAsync();

            // The first emitted list must hold exactly one conference.
            var conference = (await conferencesService.Connect().ToCollection().FirstAsync().Timeout(Timeout)).Single();
            Assert.AreEqual("Planning", conference.Name);
            Assert.IsTrue(conference.IsModerator);
            Assert.AreEqual(OneHubConferenceState.Waiting, conference.ConferenceState);
            Assert.AreEqual("Charlie Example", conference.ConferenceParticipants.Single(p => !p.IsModerator).DisplayName);
        }

        [Test]
        public async Task ConferenceCreatedAfterTheRestSessionTimedOut()
        {
            var bob = await LoginAsync("bob");
            // Ends bob's REST session directly with a DELETE on the login resource of the PBX web
            // port, sending his current token, and checks that it succeeded.
            using var logout = new HttpRequestMessage(HttpMethod.Delete, $"http://{PbxHost}:{Pbx.State.WebPort}/rest/login");
            logout.Headers.Add("authToken", await bob.RestLogin.GetAuthTokenAsync());
            (await new HttpClient().SendAsync(logout)).EnsureSuccessStatusCode();

            // The conference request is made after the session has ended, and the test expects it
            // to reach the PBX anyway.
            await bob.Conferences.CreateConferenceAsync(new ManagedConference(Name: "Planning"), 2);

            // The PBX must hold exactly one conference whose body name is Planning.
            Assert.AreEqual("Planning", (string)Pbx.State.Conferences.Single().Body["name"]);
        }

        [Test]
        public async Task ConferenceKeepsAnOutsideParticipantAndCallsTheMarkedOnStart()
        {
            var bob = await LoginAsync("bob");
            // Four participants: bob as moderator, alice not called on start, charlie called on
            // start, and an outside number with empty ids that is also called on start.
            var participants = new List<OneHubConferenceParticipant>
            {
                new("2", "2", "Bob Example", "202", true, false, "bob@example.org"),
                new("1", "1", "Alice Example", "201", false, false, "alice@example.org"),
                new("3", "3", "Charlie Example", "203", false, true, "charlie@example.org"),
                new(string.Empty, string.Empty, "Dora Miller", "02215550101", false, true, "dora@example.org")
            };
            var conferenceService = new OneHubConferenceService(bob.Conferences, bob.Users);
            await conferenceService.CreateConferenceAsync("Review", DateTime.Now.AddHours(1), OneHubRecurrence.OneTimeEvent, participants);
            var conferencesService = new ConferencesService(bob.Conferences, bob.Users);
            await conferencesService.LoadAsync();

            var conference = (await conferencesService.Connect().ToCollection().FirstAsync().Timeout(Timeout)).Single();
            // The outside participant is found by its empty user id; its number, email and call on
            // start must survive the round trip, as must charlie's.
            var outside = conference.ConferenceParticipants.Single(p => p.UserId == string.Empty);
            Assert.AreEqual(("02215550101", "dora@example.org", true), (outside.PhoneNumber, outside.EmailAddress, outside.CallOnStart));
            var charlie = conference.ConferenceParticipants.Single(p => p.UserId == "3");
            Assert.AreEqual(("203", "charlie@example.org", true), (charlie.PhoneNumber, charlie.EmailAddress, charlie.CallOnStart));

            // Starting the conference must ring charlie, who is marked to be called, and must not
            // ring alice.
            await conferenceService.StartConferenceAsync(conference.Id);

            WaitForLeg("charlie", CallState.RINGING);
            Assert.IsNull(FindLeg("alice", CallState.RINGING), "alice is not marked to be called on start");
        }

        [Test]
        public async Task ChatMessageBetweenTwoUsers()
        {
            var alice = await LoginAsync("alice");
            var bob = await LoginAsync("bob");
            await alice.Chat.IsLoggedInChanged.FirstAsync(isLoggedIn => isLoggedIn).Timeout(Timeout);
            await bob.Chat.IsLoggedInChanged.FirstAsync(isLoggedIn => isLoggedIn).Timeout(Timeout);
            IChatService aliceChat = alice.Chat, bobChat = bob.Chat;

            // Looks up bob's chat id from his user id 2 through alice's account service; alice
            // opens a session to it, and the send must return NoError.
            var bobJabberId = await new OneHubChatService(alice.Accounts).GetChatIdAsync("2");
            var aliceSession = await aliceChat.OpenPeer2PeerChatSessionAsync(bobJabberId, true);
            Assert.AreEqual(ErrorCode.NoError, await aliceSession.SendChatMessageAsync("Hello Bob"));

            // bob's session appears in his list keyed by alice's own chat user id.
            var bobSession = await bobChat.ConnectPeer2PeerChatSessions().ToCollection()
                .Select(sessions => sessions.FirstOrDefault(session => session.PeerJabberId == aliceChat.OwnXmppUserId))
                .FirstAsync(session => session != null).Timeout(Timeout);
            // The first non-null last message must be alice's text and not yet seen, and the
            // assertion takes the first new-messages value, which must be true.
            var message = await bobSession.LastChatMessageChanged.FirstAsync(chatMessage => chatMessage != null).Timeout(Timeout);
            Assert.AreEqual("Hello Bob", message.MessageText);
            Assert.IsFalse(message.Seen);
            Assert.IsTrue(await bobSession.HasNewMessagesChanged.FirstAsync().Timeout(Timeout));

            // Marking the message seen by peer id and message hash must update that same message
            // object and turn the new-messages flag false.
            await bobChat.SetSessionMessageSeenAsync(aliceChat.OwnXmppUserId, message.MessageHash);
            Assert.IsTrue(message.Seen);
            Assert.IsFalse(await bobSession.HasNewMessagesChanged.FirstAsync().Timeout(Timeout));
        }

        [Test]
        public async Task ChatSearchInTheSessionOrInAllSessions()
        {
            var alice = await LoginAsync("alice");
            await alice.Chat.IsLoggedInChanged.FirstAsync(isLoggedIn => isLoggedIn).Timeout(Timeout);
            IChatService aliceChat = alice.Chat;
            // alice opens sessions to user ids 2 and 3 and sends one message to each; both texts
            // contain agenda, one of them capitalized.
            var bobSession = await aliceChat.OpenPeer2PeerChatSessionAsync(await new OneHubChatService(alice.Accounts).GetChatIdAsync("2"), true);
            var charlieSession = await aliceChat.OpenPeer2PeerChatSessionAsync(await new OneHubChatService(alice.Accounts).GetChatIdAsync("3"), true);
            Assert.AreEqual(ErrorCode.NoError, await bobSession.SendChatMessageAsync("Agenda for Monday"));
            Assert.AreEqual(ErrorCode.NoError, await charlieSession.SendChatMessageAsync("The agenda is out"));

            // Searching within bob's session must return only his session, so the lowercase query
            // has to match the capitalized Agenda.
            aliceChat.SearchMessages(bobSession, "agenda");
            var inSession = await aliceChat.ConnectSearchResults().ToCollection().FirstAsync().Timeout(Timeout);
            Assert.AreEqual(new[] { bobSession.PeerJabberId }, inSession.Select(found => found.PeerJabberId));

            // A null session searches all sessions, so both peers are expected, in any order.
            aliceChat.SearchMessages(null, "agenda");
            var inAll = await aliceChat.ConnectSearchResults().ToCollection().FirstAsync().Timeout(Timeout);
            CollectionAssert.AreEquivalent(new[] { bobSession.PeerJabberId, charlieSession.PeerJabberId }, inAll.Select(found => found.PeerJabberId));
        }

        /// <summary>Switches on the user's redirect of the kind, once the update has set its target.</summary>
        private static async Task<OneHubRedirect> SwitchOnRedirectAsync(UserServices user, OneHubRedirectType redirectType,
            Func<OneHubRedirectService, OneHubRedirect, Task> setTarget)
        {
            var redirectService = new OneHubRedirectService(user.Redirects);
            // Waits until the user's redirect list has one of the requested type and uses the
            // first match.
            var redirect = await redirectService.Connect().ToCollection()
                .Select(redirects => redirects.FirstOrDefault(r => r.RedirectType == redirectType))
                .FirstAsync(r => r != null).Timeout(Timeout);
            // The target is set before the redirect is switched on, and the method then waits
            // until the same object reports enabled.
            await setTarget(redirectService, redirect);
            await redirectService.EnableRedirectAsync(redirect.RedirectId);
            await redirect.EnabledChanged.FirstAsync(enabled => enabled).Timeout(Timeout);
            return redirect;
        }

        /// <summary>
        /// The PBX serves each session on its own thread, so legs are read under a lock on
        /// Pbx.State; returns the first leg owned by the login id in that state, or null.
        /// </summary>
        private Leg FindLeg(string loginId, CallState state)
        {
            lock (Pbx.State)
            {
                return Pbx.State.Legs.FirstOrDefault(leg => leg.Owner.Data.LoginId == loginId && leg.Call.getState() == state);
            }
        }

        private Leg WaitForLeg(string loginId, CallState state)
        {
            Leg leg = null;
            // The lambda keeps the leg found on the last poll; if none appears within Timeout, the
            // assert fails, naming the state and login id.
            Assert.IsTrue(SpinWait.SpinUntil(() => (leg = FindLeg(loginId, state)) != null, Timeout), $"no {state} call of {loginId}");
            return leg;
        }

        /// <summary>A user logged in with the older UCI and REST services the newer ones are built on, on the user's own event service.</summary>
        private async Task<UserServices> LoginAsync(string loginId)
        {
            // Each user gets an own EventService, so one user's connection-state events do not
            // reach another user's services.
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent, EventType.RestConnectionStateEvent });
            var restLoginService = new RestLoginService(eventService);
            var uciConnectionService = new UciConnectionService(eventService);
            var restUsersService = new RestUsersService(restLoginService, eventService);
            // All of the user's services share that EventService; the UCI ones share one
            // connection service, and the REST ones share one login service.
            var user = new UserServices(
                eventService,
                uciConnectionService,
                new PhoneNumberConverterService(false, eventService, restUsersService),
                new UciCallService(uciConnectionService, eventService),
                new UciPhoneService(uciConnectionService, eventService),
                new UciQueueService(uciConnectionService, eventService),
                new UciRedirectService(uciConnectionService, eventService),
                new UciFmcPhoneService(uciConnectionService, eventService),
                restUsersService,
                restLoginService,
                new RestConferencesService(restLoginService, eventService),
                new UciAccountService(uciConnectionService, eventService),
                new ChatService(eventService, restUsersService, new UciGroupService(uciConnectionService, eventService)));

            // Logs on to the PBX's UCI port with the login id, using the login id itself as
            // password.
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(loginId)
            });
            // The queue, redirect and phone services must each report connected, since tests use
            // them at once.
            await user.Queue.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            await user.Redirects.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            await user.Phone.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            // REST logs on separately, so the own user is polled every 100 ms until it is returned
            // or Timeout has passed.
            var restLoggedIn = DateTime.Now + Timeout;
            while (await user.Users.GetOwnUserAsync() == null)
            {
                Assert.Less(DateTime.Now, restLoggedIn, "REST not logged in");
                await Task.Delay(100);
            }

            return user;
        }

        /// <summary>
        /// Holds one logged-in user's services, which the tests reach through its properties.
        /// </summary>
        private sealed record UserServices(EventService Events, UciConnectionService Connection, PhoneNumberConverterService Converter,
            UciCallService Calls, UciPhoneService Phone, UciQueueService Queue, UciRedirectService Redirects, UciFmcPhoneService FmcPhones,
            RestUsersService Users, RestLoginService RestLogin, RestConferencesService Conferences, UciAccountService Accounts, ChatService Chat);
    }
}
