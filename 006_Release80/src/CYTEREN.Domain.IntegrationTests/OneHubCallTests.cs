/*
 * Exercises the asynchronous call actions of IPhoneService and the OneHub call, journal and
 * transcription services between three real logged-in clients and their soft phones. The clients
 * come from IntegrationTestsBase and are logged in once for the whole fixture, and the fixture
 * must not run in parallel with other tests. ConnectAsync, ConsultAsync and ForwardAsync build the
 * call situations the tests start from, and they poll the clients' call groups for participants in
 * a given state. Record and AssertSteps check the order in which states were reported. Each wait
 * ends in a TimeoutException after 20 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using DynamicData;

using NUnit.Framework;

using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Transcription.Models;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The call actions of the newer layer (IPhoneService's asynchronous members, the OneHub call and transcription services)
    /// between three logged-in users of the PBX stand-in, with their soft phones.
    /// </summary>
    [TestFixture("PbxHost", new[] { "31", "32", "33" }, "<password>")]
    [NonParallelizable]
    public class OneHubCallTests : IntegrationTestsBase
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        public OneHubCallTests(string networkHost, string[] loginIds, string password) : base(networkHost, loginIds, password)
        {
        }

        [OneTimeSetUp]
        public override void OneTimeSetUp()
        {
            base.OneTimeSetUp();
            // Logs in the three clients once. Every test reuses them as TestClients[0] to [2].
            LoginTest();
        }

        [OneTimeTearDown]
        public override void OneTimeTearDown() => base.OneTimeTearDown();

        [SetUp]
        public override Task SetUp() => base.SetUp();

        [TearDown]
        public override Task TearDown() => base.TearDown();

        [Test]
        public async Task CallIsPlacedAnsweredAndHungUpOnBothSides()
        {
            var (alice, bob) = (TestClients[0], TestClients[1]);
            // Recording starts before any call exists, so the very first states of both sides are
            // captured.
            var (callerGroups, callerParticipants, callerRecording) = Record(alice);
            var (calledGroups, calledParticipants, calledRecording) = Record(bob);
            using var recordings = new CompositeDisposable(callerRecording, calledRecording);

            var (caller, called) = await ConnectAsync(alice, bob);

            Assert.AreEqual(OneHubCallDirection.Outgoing, caller.CallDirection);
            Assert.AreEqual(OneHubCallDirection.Outgoing, GroupOf(alice, caller).CallDirection);
            Assert.AreEqual(OneHubCallDirection.Inbound, called.CallDirection);
            Assert.AreEqual(OneHubCallDirection.Inbound, GroupOf(bob, called).CallDirection);
            // The number the caller reports as its own is the one the called side sees as its
            // peer.
            Assert.AreEqual(caller.OwnNumber, called.PeerNumber);

            await alice.Phone.HangupCallAsync(caller.CallParticipantId);

            // Both sides must have no call groups left before the recorded states are checked.
            // Otherwise later states might still be missing.
            await alice.WaitForCallGroupCount(0);
            await bob.WaitForCallGroupCount(0);
            AssertSteps(callerParticipants, OneHubCallState.NotKnownYet, OneHubCallState.Ringing, OneHubCallState.Connected);
            // Only the relative order counts. States reported between these steps, or repeated
            // ones, do not fail the check.
            AssertSteps(callerGroups, OneHubCallState.Dialling, OneHubCallState.Proceeding, OneHubCallState.Dialing);
            AssertSteps(calledParticipants, OneHubCallState.Ringing, OneHubCallState.Connected);
            AssertSteps(calledGroups, OneHubCallState.Ringing, OneHubCallState.Dialing);
        }

        [Test]
        public async Task HeldCallIsTransferredToTheSecondCall()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (caller, called) = await ConnectAsync(alice, bob);

            await bob.Phone.HoldAsync(called.CallParticipantId);
            await WaitForStateAsync(called, OneHubCallState.OnHold);
            await WaitForGroupStateAsync(GroupOf(bob, called), OneHubCallState.OnHold);
            // The held participant must be the only parked call of the user who put it on hold.
            CollectionAssert.AreEqual(new[] { called.CallParticipantId }, await bob.Phone.GetParkedCallParticipantIdsAsync());

            // A second call from the user holding the first call. That user then transfers the
            // held call into it.
            var (bobToCharlie, _) = await ConnectAsync(bob, charlie);
            await bob.Phone.TransferAsync(bobToCharlie.CallParticipantId, called.CallParticipantId);

            await bob.WaitForCallGroupCount(0);
            var charliesNumber = await charlie.GetInternalNumberAsync();
            // After the transfer the original caller's peer becomes the third user. The caller
            // stays connected, and the transferring user has no call groups left.
            await caller.PeerNumberChanged.FirstAsync(number => number == charliesNumber).Timeout(Timeout);
            Assert.AreEqual(OneHubCallState.Connected, caller.CallState);
        }

        [Test]
        public async Task ConsultationCallReportsItsStatesAndTheHeldCallIsTakenBack()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (_, called) = await ConnectAsync(alice, bob);
            var (group, consultation) = await ConsultAsync(bob, called, charlie);
            // The consultation puts the first call into UserHoldConsultation and the whole group
            // into InternalHold.
            Assert.AreEqual(OneHubCallState.UserHoldConsultation, called.CallState);
            Assert.AreEqual(OneHubCallState.InternalHold, group.CallState);

            // Resuming the held call reverses the roles. The first call waits for approval, the
            // consultation call is held, and the group reports BasicCallOnHold.
            await bob.Phone.ResumeAsync(called.CallParticipantId);

            await WaitForStateAsync(called, OneHubCallState.UserApproveConsultation);
            await WaitForStateAsync(consultation, OneHubCallState.UserHoldConsultation);
            await WaitForGroupStateAsync(group, OneHubCallState.BasicCallOnHold);
        }

        [Test]
        public async Task ConsultationCallIsTransferred()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (caller, called) = await ConnectAsync(alice, bob);
            var (_, consultation) = await ConsultAsync(bob, called, charlie);

            // Transferring from the consultation call connects the original caller to the
            // consulted user. This is checked through the caller's peer number, as in the
            // held-call transfer.
            await bob.Phone.TransferConsultationCallAsync(consultation.CallParticipantId);

            await bob.WaitForCallGroupCount(0);
            var charliesNumber = await charlie.GetInternalNumberAsync();
            await caller.PeerNumberChanged.FirstAsync(number => number == charliesNumber).Timeout(Timeout);
            Assert.AreEqual(OneHubCallState.Connected, caller.CallState);
        }

        [Test]
        public async Task HeldAndActiveCallsBecomeAConferenceThatIsLeftAndJoined()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (caller, called) = await ConnectAsync(alice, bob);
            // Placing a second call while connected puts the first call on hold, which the next
            // line waits for.
            var (bobToCharlie, charlieFromBob) = await ConnectAsync(bob, charlie);
            await WaitForStateAsync(called, OneHubCallState.OnHold);

            // The held call and the active call are joined. Both remote participants then report
            // Conference.
            await bob.Phone.ConferenceAsync([called.CallParticipantId, bobToCharlie.CallParticipantId]);

            await WaitForStateAsync(caller, OneHubCallState.Conference);
            await WaitForStateAsync(charlieFromBob, OneHubCallState.Conference);
            Assert.IsTrue(bob.Phone.IsConferenceOngoing());
            var conference = await WaitForGroupAsync(bob, OneHubCallState.Conference);
            await WaitForGroupStateAsync(GroupOf(alice, caller), OneHubCallState.ConnectedActive);

            // Leaving and then joining again act on the conference group's primary participant.
            // The group goes to ConferenceOnHold and back to Conference.
            await bob.Phone.LeaveConferenceCallAsync(conference.PrimaryCallParticipant.CallParticipantId);
            await WaitForGroupStateAsync(conference, OneHubCallState.ConferenceOnHold);
            await bob.Phone.JoinConferenceAsync(conference.PrimaryCallParticipant.CallParticipantId);
            await WaitForGroupStateAsync(conference, OneHubCallState.Conference);

            // When the remote side leaves, its group falls back from ConnectedActive to a plain
            // connected call.
            await alice.Phone.LeaveConferenceCallAsync(caller.CallParticipantId);
            await WaitForGroupStateAsync(GroupOf(alice, caller), OneHubCallState.Connected);
        }

        [Test]
        public async Task ForwardedCallRingsAtItsTargetThatCanSendItToAMailbox()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var forwarded = await ForwardAsync(alice, bob, charlie);

            // The forwarded call carries the number of the user who forwarded it. After the
            // forward that user has no call groups left.
            Assert.AreEqual(await bob.GetInternalNumberAsync(), forwarded.ForwarderNumber);
            await WaitForGroupStateAsync(GroupOf(charlie, forwarded), OneHubCallState.AvailableEntered);
            await bob.WaitForCallGroupCount(0);
        }

        [Test]
        public async Task ForwardedCallIsTransferredToAMailbox()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var forwarded = await ForwardAsync(alice, bob, charlie);
            await WaitForGroupStateAsync(GroupOf(charlie, forwarded), OneHubCallState.AvailableEntered);

            // The mailbox id is that of the user who now holds the call, so the call is sent to
            // its own mailbox.
            await charlie.Phone.TransferToVoicemailBoxAsync(forwarded.CallParticipantId, charlie.GetMailboxId());

            // The mailbox call is found by its group state OK, while its primary participant
            // reports VoiceMailbox.
            var mailboxCall = await WaitForGroupAsync(charlie, OneHubCallState.OK);
            Assert.AreEqual(OneHubCallState.VoiceMailbox, mailboxCall.PrimaryCallParticipant.CallState);
        }

        [Test]
        public async Task CallDataSetByTheCallerIsReadWhereTheCallArrives()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            // The third user's call service is created before the forwarded call arrives, and the
            // test keeps no reference to it.
            _ = new OneHubCallService(charlie.RestCalls, charlie.Phone, charlie.Events);
            await alice.Phone.PlaceCallWithPhoneAsync(await bob.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            var caller = await WaitForParticipantAsync(alice, OneHubCallState.Ringing);
            // The call data is set on the ringing caller's call id before the call is forwarded.
            // It is expected to reach the forward target as bot output under the same key.
            await new OneHubCallService(alice.RestCalls, alice.Phone, alice.Events).SetCallDataAsync(caller.CallId, "Reason", "the offer");

            var called = await WaitForParticipantAsync(bob, OneHubCallState.Ringing);
            await bob.Phone.ForwardAsync(called.CallParticipantId, await charlie.GetInternalNumberAsync(), PhoneNumberSource.DialIn);
            var forwarded = await WaitForParticipantAsync(charlie, OneHubCallState.Ringing);

            var botOutput = await forwarded.IsBotOutputChanged.FirstAsync(output => output.ContainsKey("Reason")).Timeout(Timeout);
            Assert.AreEqual("the offer", botOutput["Reason"]);
        }

        [Test]
        public async Task CallbackOnBusyIsOfferedRequestedAndGivenUp()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            // With call-waiting indication off, a second call to the user who is already connected
            // is expected to end as Busy instead of waiting.
            await bob.SetCallWaitingIndicationAsync(false);
            await ConnectAsync(alice, bob);
            // Recording starts after the first connection, so only the busy caller's own states
            // are checked at the end.
            var (groups, participants, recording) = Record(charlie);
            using var _ = recording;

            await charlie.Phone.PlaceCallWithPhoneAsync(await bob.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            var busy = await WaitForParticipantAsync(charlie, OneHubCallState.Busy);
            await WaitForGroupStateAsync(GroupOf(charlie, busy), OneHubCallState.TransferIncoming);

            // Asking for a callback on busy changes the participant to CallbackOnBusy and its
            // group to BusyCallback. Removing it ends the group.
            await charlie.Phone.RequestCallbackOnBusyAsync(busy.CallParticipantId);
            await WaitForStateAsync(busy, OneHubCallState.CallbackOnBusy);
            await WaitForGroupStateAsync(GroupOf(charlie, busy), OneHubCallState.BusyCallback);

            await charlie.Phone.RemoveCallbackOnBusyAsync(busy.CallParticipantId);
            await charlie.WaitForCallGroupCount(0);
            AssertSteps(participants, OneHubCallState.NotKnownYet, OneHubCallState.Busy, OneHubCallState.CallbackOnBusy);
            AssertSteps(groups, OneHubCallState.Dialling, OneHubCallState.Busy, OneHubCallState.TransferIncoming, OneHubCallState.BusyCallback);
        }

        [Test]
        public async Task TranscriptionSessionIsPausedResumedAndReadyWhenTheCallEnds()
        {
            var (alice, bob) = (TestClients[0], TestClients[1]);
            var sessions = new OneHubTranscriptionSessionService(alice.RestCalls, alice.Phone);
            var summaryTasks = new OneHubSummaryTaskService(alice.RestCalls);
            var (caller, called) = await ConnectAsync(alice, bob);
            await new OneHubCallService(alice.RestCalls, alice.Phone, alice.Events).SetCallDataAsync(caller.CallId, "Note", "about the offer");
            // Setting the Note key is expected to update the caller participant's Note property at
            // once.
            Assert.AreEqual("about the offer", caller.Note);

            var session = await sessions.StartTranscriptionAsync(caller.CallId);
            Assert.AreEqual(OneHubTranscriptionState.Processing, session.TranscriptionState);
            await sessions.PauseTranscriptionAsync(session);
            Assert.AreEqual(OneHubTranscriptionState.Paused, session.TranscriptionState);
            await sessions.ResumeTranscriptionAsync(session);
            Assert.AreEqual(OneHubTranscriptionState.Processing, session.TranscriptionState);
            // No summary task exists while the transcription is still running.
            CollectionAssert.IsEmpty(await summaryTasks.GetSummaryTasks(session.SessionId));

            // Both waits are subscribed before the hangup, so the ready transcription and the
            // journal entry created when the call ends cannot be missed.
            var ready = sessions.TranscriptionReady.FirstAsync().Timeout(Timeout).ToTask();
            var journalEntry = new OneHubJournalService(alice.CallList, alice.Events).JournalEntryCreated.FirstAsync().Timeout(Timeout).ToTask();
            await bob.Phone.HangupCallAsync(called.CallParticipantId);
            var content = await ready;
            // The journal entry for the ended call refers to the transcription session by its
            // session id.
            Assert.AreEqual(session.SessionId, (await journalEntry).TranscriptionId);

            Assert.AreEqual(session.SessionId, content!.SessionId);
            StringAssert.Contains(caller.PeerNumber, content.Title);
            // Exactly one summary task is expected. Marking it completed must show up when the
            // tasks are read again.
            var task = (await summaryTasks.GetSummaryTasks(session.SessionId)).Single();
            Assert.IsFalse(task.IsCompleted);
            await summaryTasks.UpdateSummaryTask(session.SessionId, task.Id, true);
            Assert.IsTrue((await summaryTasks.GetSummaryTasks(session.SessionId)).Single().IsCompleted);
        }

        [Test]
        public void TranscriptionOfACallThatIsNotConnectedIsRefused()
        {
            var sessions = new OneHubTranscriptionSessionService(TestClients[0].RestCalls, TestClients[0].Phone);

            // A call id that matches no connected call makes StartTranscriptionAsync throw
            // InvalidOperationException.
            Assert.ThrowsAsync<InvalidOperationException>(() => sessions.StartTranscriptionAsync("no-such-call"));
        }

        /// <summary>The one client's call that it forwards, while it rings, to the third: the participant ringing at the third.</summary>
        private static async Task<CallParticipant> ForwardAsync(TestClient from, TestClient to, TestClient target)
        {
            // The target only starts ringing after the forward. The returned participant is the
            // one at the target, found by its Ringing state.
            await from.Phone.PlaceCallWithPhoneAsync(await to.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            var called = await WaitForParticipantAsync(to, OneHubCallState.Ringing);
            await to.Phone.ForwardAsync(called.CallParticipantId, await target.GetInternalNumberAsync(), PhoneNumberSource.DialIn);
            return await WaitForParticipantAsync(target, OneHubCallState.Ringing);
        }

        /// <summary>The client places a consultation call from its connected call to the third, who answers: the call group and
        /// the consultation call, both connected.</summary>
        private static async Task<(CallGroup Group, CallParticipant Consultation)> ConsultAsync(TestClient client, CallParticipant connected,
            TestClient target)
        {
            // The group is looked up while the connected call is still its only participant.
            // GroupOf fails unless exactly one group holds that participant.
            var group = GroupOf(client, connected);
            await client.Phone.PlaceConsultationCallAsync(await target.GetInternalNumberAsync(), connected.CallParticipantId);
            await WaitForStateAsync(connected, OneHubCallState.UserHoldConsultation);
            await WaitForGroupStateAsync(group, OneHubCallState.InternalHold);
            // Once the group reports InternalHold, its primary participant is the new consultation
            // call and no longer the held one.
            var consultation = group.PrimaryCallParticipant;
            var consulted = await WaitForParticipantAsync(target, OneHubCallState.Ringing);
            // Answering is only tried once the consulted side reports that answering is possible.
            await consulted.IsAnswerCallPossibleChanged.FirstAsync(isPossible => isPossible).Timeout(Timeout);

            await target.Phone.AnswerCallAsync(consulted.CallParticipantId);

            // The consultation is complete when its participant reaches UserTransferConsultation,
            // that is, once the transfer can be offered.
            await WaitForStateAsync(consultation, OneHubCallState.UserTransferConsultation);
            return (group, consultation);
        }

        /// <summary>The one client calls the other, which answers on its soft phone: the two connected participants.</summary>
        private static async Task<(CallParticipant Caller, CallParticipant Called)> ConnectAsync(TestClient from, TestClient to)
        {
            await from.Phone.PlaceCallWithPhoneAsync(await to.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            // Both participants are found by polling for the Ringing state. The caller's side is
            // expected to report Ringing while the callee rings.
            var caller = await WaitForParticipantAsync(from, OneHubCallState.Ringing);
            var called = await WaitForParticipantAsync(to, OneHubCallState.Ringing);
            // The called side answers only once the participant says answering is possible. Both
            // sides must then report Connected.
            await called.IsAnswerCallPossibleChanged.FirstAsync(isPossible => isPossible).Timeout(Timeout);

            await to.Phone.AnswerCallAsync(called.CallParticipantId);

            await WaitForStateAsync(caller, OneHubCallState.Connected);
            await WaitForStateAsync(called, OneHubCallState.Connected);
            return (caller, called);
        }

        // Completes on the first CallStateChanged value equal to the state and throws a
        // TimeoutException after 20 seconds. A state reached before the subscription counts only
        // if CallStateChanged replays it.
        private static async Task WaitForStateAsync(CallParticipant callParticipant, OneHubCallState callState) =>
            await callParticipant.CallStateChanged.FirstAsync(state => state == callState).Timeout(Timeout);

        private static async Task WaitForGroupStateAsync(CallGroup callGroup, OneHubCallState callState) =>
            await callGroup.CallStateChanged.FirstAsync(state => state == callState).Timeout(Timeout);

        // ToList takes a snapshot of the collection, which other threads change. Single throws
        // unless exactly one group contains the participant.
        private static CallGroup GroupOf(TestClient client, CallParticipant callParticipant) =>
            client.CallGroupObservableCollection.ToList().Single(callGroup => callGroup.CallParticipants.Contains(callParticipant));

        /// <summary>The first of the client's call groups that is in the state (polled: the calls change on other threads).</summary>
        private static async Task<CallGroup> WaitForGroupAsync(TestClient client, OneHubCallState callState) =>
            await Observable.Interval(TimeSpan.FromMilliseconds(100))
                .Select(_ => client.CallGroupObservableCollection.ToList().FirstOrDefault(callGroup => callGroup.CallState == callState))
                .FirstAsync(callGroup => callGroup != null)
                .Timeout(Timeout);

        /// <summary>The states that the client's call groups and participants report from now on, in order.</summary>
        private static (ConcurrentQueue<OneHubCallState> Groups, ConcurrentQueue<OneHubCallState> Participants, IDisposable Recording) Record(
            TestClient client)
        {
            // Concurrent queues are used because state changes arrive on other threads while the
            // test thread reads them.
            var (groups, participants) = (new ConcurrentQueue<OneHubCallState>(), new ConcurrentQueue<OneHubCallState>());
            // Each merge subscribes to the group stream from Connect and to every group that the
            // stream adds. The second merge goes one level further, into each group's
            // participants. Disposing the composite ends both recordings.
            var recording = new CompositeDisposable(
                client.Phone.Connect().MergeMany(callGroup => callGroup.CallStateChanged).Subscribe(groups.Enqueue),
                client.Phone.Connect().MergeMany(callGroup => callGroup.ConnectParticipants().MergeMany(participant => participant.CallStateChanged))
                    .Subscribe(participants.Enqueue));
            return (groups, participants, recording);
        }

        /// <summary>The steps were reported in this order (other states may come between them).</summary>
        private static void AssertSteps(IEnumerable<OneHubCallState> reported, params OneHubCallState[] steps)
        {
            // Checks that the steps appear as an ordered subsequence of the reported states.
            // Reported [Ringing, Ringing, Connected] with steps [Ringing, Connected] removes both
            // steps and passes. Reported [Connected, Ringing] leaves Connected unmatched and fails
            // with the full list in the message.
            var states = reported.ToList();
            var remaining = new Queue<OneHubCallState>(steps);
            foreach (var state in states)
            {
                // Each reported state matches at most the next expected step. Other states, and
                // repeats of a step already matched, are skipped.
                if (remaining.Count > 0 && remaining.Peek() == state)
                {
                    remaining.Dequeue();
                }
            }

            CollectionAssert.IsEmpty(remaining, $"reported: {string.Join(", ", states)}");
        }

        /// <summary>The first participant of the client's calls that is in the state (polled: the calls change on other threads).</summary>
        private static async Task<CallParticipant> WaitForParticipantAsync(TestClient client, OneHubCallState callState) =>
            await Observable.Interval(TimeSpan.FromMilliseconds(100))
                .Select(_ => client.CallGroupObservableCollection.ToList().SelectMany(callGroup => callGroup.CallParticipants.ToList())
                    .FirstOrDefault(callParticipant => callParticipant.CallState == callState))
                .Retry()
                .FirstAsync(callParticipant => callParticipant != null)
                .Timeout(Timeout);
    }
}
