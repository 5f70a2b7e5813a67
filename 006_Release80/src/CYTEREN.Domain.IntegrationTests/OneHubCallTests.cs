using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using NUnit.Framework;

using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Models;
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
            var (caller, called) = await ConnectAsync(TestClients[0], TestClients[1]);

            Assert.AreEqual(OneHubCallDirection.Outbound, caller.CallDirection);
            Assert.AreEqual(OneHubCallDirection.Inbound, called.CallDirection);
            Assert.AreEqual(caller.OwnNumber, called.PeerNumber);

            await TestClients[0].Phone.HangupCallAsync(caller.CallParticipantId);

            await TestClients[0].WaitForCallGroupCount(0);
            await TestClients[1].WaitForCallGroupCount(0);
        }

        [Test]
        public async Task HeldCallIsTransferredToTheSecondCall()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (caller, called) = await ConnectAsync(alice, bob);

            await bob.Phone.HoldAsync(called.CallParticipantId);
            await WaitForStateAsync(called, OneHubCallState.OnHold);
            CollectionAssert.AreEqual(new[] { called.CallParticipantId }, await bob.Phone.GetParkedCallParticipantIdsAsync());

            var (bobToCharlie, _) = await ConnectAsync(bob, charlie);
            await bob.Phone.TransferAsync(bobToCharlie.CallParticipantId, called.CallParticipantId);

            await bob.WaitForCallGroupCount(0);
            var charliesNumber = await charlie.GetInternalNumberAsync();
            await caller.PeerNumberChanged.FirstAsync(number => number == charliesNumber).Timeout(Timeout);
            Assert.AreEqual(OneHubCallState.Talking, caller.CallState);
        }

        [Test]
        public async Task HeldAndActiveCallsBecomeAConference()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            var (caller, called) = await ConnectAsync(alice, bob);
            var (bobToCharlie, charlieFromBob) = await ConnectAsync(bob, charlie);
            await WaitForStateAsync(called, OneHubCallState.OnHold);

            await bob.Phone.ConferenceAsync([called.CallParticipantId, bobToCharlie.CallParticipantId]);

            await WaitForStateAsync(caller, OneHubCallState.Conference);
            await WaitForStateAsync(charlieFromBob, OneHubCallState.Conference);
            Assert.IsTrue(bob.Phone.IsConferenceOngoing());
        }

        [Test]
        public async Task CallbackOnBusyIsOfferedRequestedAndGivenUp()
        {
            var (alice, bob, charlie) = (TestClients[0], TestClients[1], TestClients[2]);
            await bob.SetCallWaitingIndicationAsync(false);
            await ConnectAsync(alice, bob);

            await charlie.Phone.PlaceCallWithPhoneAsync(await bob.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            var busy = await WaitForParticipantAsync(charlie, OneHubCallState.Hangup);
            await busy.IsCallbackOnBusyPossibleChanged.FirstAsync(isPossible => isPossible).Timeout(Timeout);

            await charlie.Phone.RequestCallbackOnBusyAsync(busy.CallParticipantId);
            await WaitForStateAsync(busy, OneHubCallState.CallbackOnBusy);

            await charlie.Phone.RemoveCallbackOnBusyAsync(busy.CallParticipantId);
            await charlie.WaitForCallGroupCount(0);
        }

        [Test]
        public async Task TranscriptionSessionIsPausedResumedAndReadyWhenTheCallEnds()
        {
            var (alice, bob) = (TestClients[0], TestClients[1]);
            var sessions = new OneHubTranscriptionSessionService(alice.RestCalls, alice.Phone);
            var summaryTasks = new OneHubSummaryTaskService(alice.RestCalls);
            var (caller, called) = await ConnectAsync(alice, bob);
            await new OneHubCallService(alice.RestCalls, alice.Phone).SetCallDataAsync(caller.CallId, "Note", "about the offer");
            Assert.AreEqual("about the offer", caller.Note);

            var session = await sessions.StartTranscriptionAsync(caller.CallId);
            Assert.AreEqual(OneHubTranscriptionState.Processing, session.TranscriptionState);
            await sessions.PauseTranscriptionAsync(session);
            Assert.AreEqual(OneHubTranscriptionState.Paused, session.TranscriptionState);
            await sessions.ResumeTranscriptionAsync(session);
            Assert.AreEqual(OneHubTranscriptionState.Processing, session.TranscriptionState);
            CollectionAssert.IsEmpty(await summaryTasks.GetSummaryTasks(session.SessionId));

            var ready = sessions.TranscriptionReady.FirstAsync().Timeout(Timeout).ToTask();
            await bob.Phone.HangupCallAsync(called.CallParticipantId);
            var content = await ready;

            Assert.AreEqual(session.SessionId, content!.SessionId);
            StringAssert.Contains(caller.PeerNumber, content.Title);
            var task = (await summaryTasks.GetSummaryTasks(session.SessionId)).Single();
            Assert.IsFalse(task.IsCompleted);
            await summaryTasks.UpdateSummaryTask(session.SessionId, task.Id, true);
            Assert.IsTrue((await summaryTasks.GetSummaryTasks(session.SessionId)).Single().IsCompleted);
        }

        [Test]
        public void TranscriptionOfACallThatIsNotConnectedIsRefused()
        {
            var sessions = new OneHubTranscriptionSessionService(TestClients[0].RestCalls, TestClients[0].Phone);

            Assert.ThrowsAsync<InvalidOperationException>(() => sessions.StartTranscriptionAsync("no-such-call"));
        }

        /// <summary>The one client calls the other, which answers on its soft phone: the two connected participants.</summary>
        private static async Task<(CallParticipant Caller, CallParticipant Called)> ConnectAsync(TestClient from, TestClient to)
        {
            await from.Phone.PlaceCallWithPhoneAsync(await to.GetInternalNumberAsync(), string.Empty, PhoneNumberSource.DialIn);
            var caller = await WaitForParticipantAsync(from, OneHubCallState.Proceeding);
            var called = await WaitForParticipantAsync(to, OneHubCallState.Ringing);
            await called.IsAnswerCallPossibleChanged.FirstAsync(isPossible => isPossible).Timeout(Timeout);

            await to.Phone.AnswerCallAsync(called.CallParticipantId);

            await WaitForStateAsync(caller, OneHubCallState.Talking);
            await WaitForStateAsync(called, OneHubCallState.Talking);
            return (caller, called);
        }

        private static async Task WaitForStateAsync(CallParticipant callParticipant, OneHubCallState callState) =>
            await callParticipant.CallStateChanged.FirstAsync(state => state == callState).Timeout(Timeout);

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
