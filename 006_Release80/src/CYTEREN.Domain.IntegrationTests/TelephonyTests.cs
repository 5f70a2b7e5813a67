/*
 * Runs end-to-end telephony scenarios against a live exchange through the logged-in clients in
 * TestClients, which the base class provides along with Logger and AssertArePeers. Each test takes
 * clients by index, gets the callee's internal number, and issues a command such as PlaceCall,
 * AnswerCall, Hold, transfer or conference. After each command it awaits the state that command
 * should produce on every affected client, because the commands return before the exchange reports
 * back. A test checks AssertArePeers on participant pairs and the CallGroupObservableCollection
 * counts after each step. Each test ends by waiting for participants to be removed and group
 * counts to fall to zero, so the next test on the same clients starts from idle.
 */
using NLog;
using NUnit.Framework;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.IntegrationTests;

/// <summary>
/// NUnit builds the fixture with these three values as constructor arguments. Three login ids are
/// supplied, and the three-party tests below need at least three entries in TestClients.
/// NonParallelizable keeps the tests from overlapping, because every test drives the same clients
/// at indexes 0, 1 and 2 and counts their call groups.
/// </summary>
[TestFixture( "PbxHost", new[] { "11", "12", "13" }, "<password>" )]
[NonParallelizable]
public class TelephonyTests : IntegrationTestsBase
{
    // Passes the fixture arguments to the base class unchanged; this class keeps no state of its
    // own.
    public TelephonyTests( string networkHost, string[] loginIds, string password )
        : base( networkHost, loginIds, password )
    {
    }

    // Only calls the base one-time setup; nothing fixture-specific is added.
    [OneTimeSetUp]
    public override void OneTimeSetUp()
    {
        base.OneTimeSetUp();
    }

    // Only calls the base one-time teardown; nothing fixture-specific is added.
    [OneTimeTearDown]
    public override void OneTimeTearDown()
    {
        base.OneTimeTearDown();
    }

    // NUnit fails the per-test setup if it runs longer than 30000 ms, which is 30 seconds; the
    // teardown below has the same limit.
    [SetUp]
    [Timeout( 30000 )]
    public override async Task SetUp()
    {
        await base.SetUp();
    }

    [TearDown]
    [Timeout( 30000 )]
    public override async Task TearDown()
    {
        await base.TearDown();
    }

    // Order(1) makes login the first ordered test, so a login failure shows up before any call
    // scenario fails for the same reason.
    [Test]
    [NonParallelizable]
    [Order(1)]
    public override void LoginTest()
    {
        base.LoginTest();
    }
    
    // Baseline two-party flow: dial, ring, answer, connect, then the caller hangs up. The other
    // tests build on this sequence.
    [Test]
    [NonParallelizable]
    [Order( 2 )]
    public async Task SimpleCallTest()
    {
        // The empty entry here and the "Done" entry at the end mark where this test starts and
        // finishes in the log.
        Logger.Info( "" );

        // Fails with an assertion message rather than an index error when fewer than two clients
        // are available.
        Assert.IsTrue( TestClients.Count >= 2 );

        var alice = TestClients[0];
        var bob = TestClients[1];

        // The number comes from the client itself at run time, not from the fixture arguments, so
        // the test does not depend on how login ids map to extensions.
        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        // PlaceCall is not awaited; the next WaitForCall is what holds the test until the exchange
        // has set up the call.
        alice.PlaceCall( bobsInternalNumber );

        // The caller's participant is the one in Ringback and the callee's the one in Ringing.
        // These two objects are then reused for every later wait, action and assertion in the
        // test.
        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        // Peers are checked while ringing and again after each state change, so a mismatch is tied
        // to the step that caused it.
        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        // Answering is confirmed only when both sides report Connected, not just the side that
        // answered.
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        alice.HangupCall( callerParticipant, true );

        // Participant removal is awaited first, then zero call groups on both clients, so the test
        // finishes with empty collections.
        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Same setup as SimpleCallTest, then the called party holds and resumes its own leg.
    [Test]
    [NonParallelizable]
    [Order( 3 )]
    public async Task HoldResumeCalledPartyTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 2 );

        var alice = TestClients[0];
        var bob = TestClients[1];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        // Only Bob's own participant is waited on for Parked; Alice's state is not checked during
        // the hold.
        bob.Hold( calledParticipant );

        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateParked, 20 );

        // Holding must not break the pairing: the same two participant objects are still peers
        // while parked.
        AssertArePeers( callerParticipant, calledParticipant );

        // Resume is sent on the same participant that was held, and it is expected to return to
        // Connected.
        bob.Resume( calledParticipant );

        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        // Here the called side ends the call, and the removal waits confirm that the caller's
        // participant is cleared as well.
        bob.HangupCall( calledParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Dials the same number twice in a row and expects the exchange to keep a single call.
    [Test]
    [NonParallelizable]
    [Order( 4 )]
    public async Task PreventDoubleCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 2 );

        var alice = TestClients[0];
        var bob = TestClients[1];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        // The two PlaceCall calls run back to back with no wait between them, so the second is
        // issued while the first is still being set up.
        alice.PlaceCall( bobsInternalNumber );
        alice.PlaceCall( bobsInternalNumber );

        // There is no state to wait for when checking that something did not happen, so a fixed
        // 5000 ms pause gives a duplicate call time to appear before counting.
        await Task.Delay( 5 * 1000 );

        // Exactly one call group on each client means the second dial did not create a second
        // call.
        Assert.AreEqual( alice.CallGroupObservableCollection.Count, 1 );
        Assert.AreEqual( bob.CallGroupObservableCollection.Count, 1 );

        // No participant objects were captured in this test, so HangupAllCalls is used to clear
        // Alice's side.
        alice.HangupAllCalls();

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }


    // Mirror of HoldResumeCalledPartyTest with the caller holding and resuming. The caller also
    // hangs up at the end.
    [Test]
    [NonParallelizable]
    [Order( 4 )]
    public async Task HoldResumeCallerTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 2 );

        var alice = TestClients[0];
        var bob = TestClients[1];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        // Hold is issued from Alice's side on callerParticipant, and only Alice's participant is
        // awaited for Parked.
        alice.Hold( callerParticipant );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateParked, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        alice.Resume( callerParticipant );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }


    // Attended transfer: Bob answers Alice, makes a consultation call to Charlie, then joins Alice
    // and Charlie and drops out.
    [Test]
    [NonParallelizable]
    public async Task AttendedTransferByCalledPartyTest()
    {
        Logger.Info( "" );

        // Three clients are required, since this scenario involves three parties.
        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        // The consultation call is tied to Bob's existing leg with Alice, which is passed as the
        // second argument.
        bob.PlaceConsultationCall( charliesInternalNumber, calledParticipant );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );
        // Bob's new consult leg is looked up with both the Consult and the Ringback state passed
        // to WaitForCall.
        var transferSourceParticipant = await bob.WaitForCall( UciCallState.CallStateConsult, UciCallState.CallStateRingback, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        // A consultation call stays inside Bob's existing call group: the counts are 1, 1 and 1.
        // TransferCallTest places a plain second call instead and gets 2 groups for Bob.
        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );
        // After Charlie answers, Bob's consult leg is expected to stay in Consult rather than move
        // to Connected.
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConsult, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        // Bob's single group now holds two participant ids: the held leg to Alice and the consult
        // leg to Charlie.
        Assert.AreEqual( 2, bob.CallGroupObservableCollection[0].CallParticipantIds.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // The transfer is started from the consult leg;
        // SwapCallAndAttendedTransferByCalledPartyTest starts it from the other leg.
        bob.TransferConsultationCall( transferSourceParticipant );

        // Both of Bob's legs must disappear, and then Bob's group count must reach 0, before the
        // other parties are checked.
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallRemoved( transferSourceParticipant, 20 );

        await bob.WaitForCallGroupCount( 0, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 0, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // These states are read straight from the participant objects with no wait. The test
        // relies on them being updated in place by the time Bob's group count has reached 0.
        Assert.AreEqual( UciCallState.CallStateConnected, callerParticipant.UciCallState );
        Assert.AreEqual( UciCallState.CallStateConnected, transferDestinationParticipant.UciCallState );

        // After the transfer the original caller and the consultation target are paired with each
        // other, though neither of them placed a call to the other.
        AssertArePeers( callerParticipant, transferDestinationParticipant  );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        // Bob's count is checked again although it already reached 0, so the test ends with all
        // three clients idle.
        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }
    
    // Same as the attended transfer, but Bob swaps back to Alice before transferring, and the
    // transfer is issued on the leg that is active after the swap.
    [Test]
    [NonParallelizable]
    public async Task SwapCallAndAttendedTransferByCalledPartyTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        bob.PlaceConsultationCall( charliesInternalNumber, calledParticipant );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );
        var transferSourceParticipant = await bob.WaitForCall( UciCallState.CallStateConsult, UciCallState.CallStateRingback, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConsult, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection[0].CallParticipantIds.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Resuming the held leg swaps the two legs: the leg to Alice moves to Consult and the leg
        // to Charlie moves to Parked.
        bob.Resume( calledParticipant );

        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConsult, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateParked, 20 );
        
        // The swap only changes Bob's side; Alice and Charlie both stay Connected.
        Assert.AreEqual( UciCallState.CallStateConnected, callerParticipant.UciCallState );
        Assert.AreEqual( UciCallState.CallStateConnected, transferDestinationParticipant.UciCallState );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        // The swap keeps both legs in Bob's single group: there are still two participant ids and
        // one group.
        Assert.AreEqual( 2, bob.CallGroupObservableCollection[0].CallParticipantIds.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        AssertArePeers( callerParticipant, calledParticipant );
        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        // The transfer is issued on calledParticipant, the leg to Alice that is in Consult after
        // the swap. It ends the same way as when issued from the consult leg.
        bob.TransferConsultationCall( calledParticipant );

        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallRemoved( transferSourceParticipant, 20 );

        await bob.WaitForCallGroupCount( 0, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 0, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        Assert.AreEqual( UciCallState.CallStateConnected, callerParticipant.UciCallState );
        Assert.AreEqual( UciCallState.CallStateConnected, transferDestinationParticipant.UciCallState );

        AssertArePeers( callerParticipant, transferDestinationParticipant  );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Bob turns the consultation call into a three-way conference instead of dropping out, then
    // quits it.
    [Test]
    [NonParallelizable]
    public async Task AttendedTransferToConferenceByCalledPartyTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        bob.PlaceConsultationCall( charliesInternalNumber, calledParticipant );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );
        var transferSourceParticipant = await bob.WaitForCall( UciCallState.CallStateConsult, UciCallState.CallStateRingback, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConsult, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection[0].CallParticipantIds.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );
        
        // Transfer-to-conference is issued on the consult leg, which then serves as Bob's
        // conference leg.
        bob.TransferToConferenceConsultationCall( transferSourceParticipant );

        // Bob's original leg to Alice is removed. The three remaining participants, one per
        // client, must all reach ConferenceActive.
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConferenceActive, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConferenceActive, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConferenceActive, 20 );

        // Each client ends up with exactly one group, so the conference does not leave Bob with
        // the old call groups.
        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // QuitConferenceCall from Bob ends the call for all three parties: each participant is
        // removed. AdHocConferenceCallTest uses LeaveConferenceCall, which keeps the conference
        // running.
        bob.QuitConferenceCall( transferSourceParticipant );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await bob.WaitForCallRemoved( transferSourceParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Transfer between two separate calls: Bob places an ordinary second call to Charlie rather
    // than a consultation call, then connects the two.
    [Test]
    [NonParallelizable]
    public async Task TransferCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        // A plain PlaceCall while connected to Alice opens a second call group on Bob. That is why
        // the counts below are 1, 2 and 1, not 1, 1 and 1.
        bob.PlaceCall( charliesInternalNumber );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );
        var transferSourceParticipant = await bob.WaitForCall( UciCallState.CallStateRingback, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );
        // Unlike a consult leg, Bob's second call goes all the way to Connected once Charlie
        // answers.
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // TransferCall takes the new leg first and Bob's leg to Alice second. It joins the two
        // remote parties and removes both of Bob's legs.
        bob.TransferCall( transferSourceParticipant, calledParticipant );
        
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallRemoved( transferSourceParticipant, 20 );

        await bob.WaitForCallGroupCount( 0, 20 );
        // Bob's groups are awaited to reach 0 before Alice's and Charlie's states are checked, so
        // the remote side is checked only once Bob is out of the call.
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 0, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Builds an ad hoc conference from two separate calls, then checks how it behaves when one
    // party hangs up and when Bob leaves, rejoins and quits.
    [Test]
    [NonParallelizable]
    public async Task AdHocConferenceCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        bob.PlaceCall( charliesInternalNumber );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );
        var transferSourceParticipant = await bob.WaitForCall( UciCallState.CallStateRingback, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( transferSourceParticipant, transferDestinationParticipant );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 2, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Both of Bob's legs are passed to Conference. Afterwards the Alice leg is removed and the
        // Charlie leg carries Bob's part in the conference, so Bob goes from 2 groups to 1.
        bob.Conference( new List<CallParticipant> { transferSourceParticipant, calledParticipant } );

        await alice.WaitForCallState( callerParticipant,  UciCallState.CallStateConferenceActive, 20 );
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConferenceActive, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConferenceActive, 20 );

        Assert.AreEqual( 1, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Alice hanging up removes only her own participant. The counts then are 0, 1 and 1, so
        // the conference continues with Bob and Charlie.
        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await alice.WaitForCallGroupCount( 0, 20 );

        Assert.AreEqual( 0, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Leaving moves Bob's leg to ConferenceInactive but keeps his group, while Charlie stays
        // ConferenceActive.
        bob.LeaveConferenceCall( transferSourceParticipant );

        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConferenceInactive, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConferenceActive, 20 );

        Assert.AreEqual( 0, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Joining the same participant brings Bob back to ConferenceActive without creating a new
        // group.
        bob.JoinConferenceCall( transferSourceParticipant );

        await bob.WaitForCallState( transferSourceParticipant, UciCallState.CallStateConferenceActive, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConferenceActive, 20 );

        Assert.AreEqual( 0, alice.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, bob.CallGroupObservableCollection.Count );
        Assert.AreEqual( 1, charlie.CallGroupObservableCollection.Count );

        // Quitting with two parties left removes both Bob's and Charlie's participants.
        bob.QuitConferenceCall( transferSourceParticipant );

        await bob.WaitForCallRemoved( transferSourceParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        // Alice's count is awaited again even though it already reached 0, so all three clients
        // are confirmed idle.
        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Forwards a call that is still ringing: Bob never answers, and the call moves to Charlie.
    [Test]
    [NonParallelizable]
    public async Task ForwardCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        // ForwardCall is sent while Bob's participant is still Ringing, with Charlie's number as
        // the target.
        bob.ForwardCall( calledParticipant, charliesInternalNumber );

        // Bob's side is cleared completely (participant removed and groups at 0) before the call
        // shows up at Charlie.
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        // Alice's original participant object is kept through the forward and is still in
        // Ringback, now ringing towards Charlie.
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateRingback, 20 );

        // Charlie's participant is a new one, picked up by state; peers are not asserted for it in
        // this test.
        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }
    // Same forward command as ForwardCallTest, but issued after Bob has answered, so Alice goes
    // from Connected back to Ringback.
    [Test]
    [NonParallelizable]
    public async Task BlindTransferCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        bob.ForwardCall( calledParticipant, charliesInternalNumber );

        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        // Alice's participant returns from Connected to Ringback while the call rings at Charlie.
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateRingback, 20 );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );

        charlie.AnswerCall( transferDestinationParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await charlie.WaitForCallState( transferDestinationParticipant, UciCallState.CallStateConnected, 20 );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Blind transfer to a party who does not answer, so the call comes back to Bob.
    [Test]
    [NonParallelizable]
    public async Task BlindTransferReturnTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        var charliesInternalNumber = await charlie.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( charliesInternalNumber ) );

        bob.ForwardCall( calledParticipant, charliesInternalNumber );

        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateRingback, 20 );

        var transferDestinationParticipant = await charlie.WaitForCall( UciCallState.CallStateRinging, 20 );

        // The No Answer timeout should be like 20 seconds
        Thread.Sleep( 30 * 1000 );

        // Charlie's ringing participant and group must both be gone, proving the call left
        // Charlie's client.
        await charlie.WaitForCallRemoved( transferDestinationParticipant, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        // Alice keeps the same participant in Ringback throughout; from her side only the ringing
        // target changes.
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateRingback, 20 );

        // CyteRen has returned the call
        var returnedBlindTransferParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        bob.AnswerCall( returnedBlindTransferParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( returnedBlindTransferParticipant, UciCallState.CallStateConnected, 20 );

        // hang up
        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await bob.WaitForCallRemoved( returnedBlindTransferParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Sends a ringing call to Bob's voicemail box, then Bob takes the caller back from the box.
    [Test]
    [NonParallelizable]
    public async Task ForwardCallToVoicemailTest()
    {
        Logger.Info( "" );

        // Only two clients are used here, so the guard checks for two instead of three.
        Assert.IsTrue( TestClients.Count >= 2 );

        var alice = TestClients[0];
        var bob = TestClients[1];

        var bobsInternalNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsInternalNumber ) );

        alice.PlaceCall( bobsInternalNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        // The mailbox id is read synchronously, unlike the internal number, and an empty result
        // fails the test before any transfer.
        var bobsMailboxId = bob.GetMailboxId();

        Assert.IsFalse( string.IsNullOrEmpty( bobsMailboxId ) );

        // After the transfer, Alice's participant reaches Connected while the mailbox answers.
        // Bob's client gets a new participant in VoicemailLinked.
        bob.TransferCallToVoicemail( calledParticipant, bobsMailboxId );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        var mailboxParticipant = await bob.WaitForCall(  UciCallState.CallStateVoicemailLinked, 20 );

        // The original ringing leg is removed, but Bob still has 1 group: the one holding the
        // voicemail-linked participant.
        await bob.WaitForCallRemoved( calledParticipant, 20 );
        await bob.WaitForCallGroupCount( 1, 20 );

        // Grabbing the caller from the box gives Bob a new Connected participant, found by state
        // with WaitForCall.
        bob.GrabVoicemailBoxCaller( mailboxParticipant );
        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        var returnedMailboxParticipant = await bob.WaitForCall( UciCallState.CallStateConnected, 20 );
        
        // The voicemail-linked participant is replaced, not kept: it is removed while the group
        // count stays at 1.
        await bob.WaitForCallRemoved( mailboxParticipant, 20 );
        await bob.WaitForCallGroupCount( 1, 20 );
        
        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        // Alice hanging up must remove the participant Bob got from the grab, not the earlier
        // ones.
        await bob.WaitForCallRemoved( returnedMailboxParticipant, 20 );

        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }
    
    // Callback on busy: Charlie calls Bob while Bob is on a call, requests a callback, and the
    // call completes once Bob is free.
    [Test]
    [NonParallelizable]
    public async Task CcbsCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsNumber ) );

        // Is negated
        await bob.SetCallWaitingIndicationAsync( false );

        alice.PlaceCall( bobsNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        charlie.PlaceCall( bobsNumber );

        // Charlie's call is expected to end straight away in Hangup, not ring, and the participant
        // must report that a callback is possible.
        var secondaryCallerParticipant = await charlie.WaitForCall( UciCallState.CallStateHangup, 20 );
        
        Assert.IsTrue( secondaryCallerParticipant.IsCallbackOnBusyPossible );

        // Give the phone a few seconds to present the options
        Thread.Sleep( 5 * 1000 );
        
        // The request is made on the hung-up participant, and that same participant is then
        // expected in CCBS.
        charlie.RequestCallbackOnBusy( secondaryCallerParticipant );
        
        await charlie.WaitForCallState( secondaryCallerParticipant, UciCallState.CallStateCCBS, 20 );

        // Give the phone a few seconds to confirm
        Thread.Sleep( 10 * 1000 );

        // Ending Alice's call frees Bob, which is what lets the pending callback go ahead.
        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await alice.WaitForCallGroupCount( 0, 20 );
        
        // Wait for the callback to trigger - this is probably not reliable when called without a debugger.
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        // The callback shows up first on Charlie's side as a Ringback participant, which Charlie
        // answers. Only after that does Bob get a Ringing participant.
        var retryCallerParticipant = await charlie.WaitForCall( UciCallState.CallStateRingback, 20 );
        Thread.Sleep( 5 * 1000 );
        charlie.AnswerCall( retryCallerParticipant, true );

        var retryCalledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );
        Thread.Sleep( 5 * 1000 );
        bob.AnswerCall( retryCalledParticipant, true );

        // A fixed pause so the retried call is up for a while before Charlie ends it.
        Thread.Sleep( 5 * 1000 );
        charlie.HangupCall( retryCallerParticipant, true );

        await charlie.WaitForCallRemoved( retryCallerParticipant, 20 );
        await bob.WaitForCallRemoved( retryCalledParticipant, 20 );
        await alice.WaitForCallGroupCount( 0, 20 );
        await bob.WaitForCallGroupCount( 0, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        Logger.Info( "Done" );
    }

    // Requests a callback on busy and then cancels it before Bob becomes free.
    [Test]
    [NonParallelizable]
    public async Task CancelCcbsCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsNumber ) );

        // Is negated
        await bob.SetCallWaitingIndicationAsync( false );

        alice.PlaceCall( bobsNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        charlie.PlaceCall( bobsNumber );

        var secondaryCallerParticipant = await charlie.WaitForCall( UciCallState.CallStateHangup, 20 );

        Assert.IsTrue( secondaryCallerParticipant.IsCallbackOnBusyPossible );

        // Give the phone a few seconds to present the options
        Thread.Sleep( 5 * 1000 );

        charlie.RequestCallbackOnBusy( secondaryCallerParticipant );

        await charlie.WaitForCallState( secondaryCallerParticipant, UciCallState.CallStateCCBS, 20 );

        // Cancelling from CCBS removes Charlie's participant and clears all of Charlie's groups.
        charlie.RemoveCallbackOnBusy( secondaryCallerParticipant );
        await charlie.WaitForCallRemoved( secondaryCallerParticipant, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );

        // Give the phone a few seconds to confirm
        Thread.Sleep( 10 * 1000 );

        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await alice.WaitForCallGroupCount( 0, 20 );
        
        // Only the removal of Bob's Alice leg is awaited at the end; no callback participant is
        // waited for after Bob becomes free.
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        Logger.Info( "Done" );
    }
    
    // Charlie declines the callback offer without requesting it.
    [Test]
    [NonParallelizable]
    public async Task IgnoreCcbsCallTest()
    {
        Logger.Info( "" );

        Assert.IsTrue( TestClients.Count >= 3 );

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        var bobsNumber = await bob.GetInternalNumberAsync();

        Assert.IsFalse( string.IsNullOrEmpty( bobsNumber ) );

        // Is negated
        await bob.SetCallWaitingIndicationAsync( false );

        alice.PlaceCall( bobsNumber );

        var callerParticipant = await alice.WaitForCall( UciCallState.CallStateRingback, 20 );
        var calledParticipant = await bob.WaitForCall( UciCallState.CallStateRinging, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        bob.AnswerCall( calledParticipant, true );

        await alice.WaitForCallState( callerParticipant, UciCallState.CallStateConnected, 20 );
        await bob.WaitForCallState( calledParticipant, UciCallState.CallStateConnected, 20 );

        AssertArePeers( callerParticipant, calledParticipant );

        charlie.PlaceCall( bobsNumber );

        var secondaryCallerParticipant = await charlie.WaitForCall( UciCallState.CallStateHangup, 20 );

        Assert.IsTrue( secondaryCallerParticipant.IsCallbackOnBusyPossible );

        // Give the phone a few seconds to present the options
        Thread.Sleep( 5 * 1000 );

        // RemoveCallbackOnBusy is used here straight from the Hangup state, with no CCBS state
        // reached first, and it still removes the participant.
        charlie.RemoveCallbackOnBusy( secondaryCallerParticipant );
        await charlie.WaitForCallRemoved( secondaryCallerParticipant, 20 );
        await charlie.WaitForCallGroupCount( 0, 20 );
        
        // Give the phone a few seconds to confirm
        Thread.Sleep( 10 * 1000 );

        // Bob is freed only after Charlie's participant and groups are gone, so any callback
        // behaviour would start from an idle Charlie.
        alice.HangupCall( callerParticipant, true );

        await alice.WaitForCallRemoved( callerParticipant, 20 );
        await alice.WaitForCallGroupCount( 0, 20 );
        
        await bob.WaitForCallRemoved( calledParticipant, 20 );

        Logger.Info( "Done" );
    }
}
