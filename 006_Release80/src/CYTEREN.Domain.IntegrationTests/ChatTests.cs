/*
 * Integration tests that run three logged-in clients against a PBX host through chat: archive
 * sync, one-to-one messages with unread tracking, temporary and persistent group rooms, and file
 * transfers that are accepted or refused. NUnit's Order attribute runs the seven tests in
 * sequence, and NonParallelizable keeps them from overlapping. They share the base class's
 * TestClients list and the archive entry seeded once in OneTimeSetUp. Message texts, subjects and
 * room names are fresh GUIDs, so each wait or lookup can only match data made by this run.
 * Server-side effects are awaited through helper waits, fixed sleeps or polling loops.
 */
using DynamicData;
using NLog;
using NUnit.Framework;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Services.Chat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CYTEREN.Domain.IntegrationTests;

/// <summary>
/// unit Test class for the chat use cases
/// </summary>
[TestFixture("PbxHost", new[] { "11","12","13"}, "<password>")]
[NonParallelizable]
public class ChatTests : IntegrationTestsBase
{
    // NUnit builds the fixture from the TestFixture attribute: the host string, the three login
    // ids and the password go unchanged to the base constructor.
    public ChatTests(string networkHost, string[] loginIds, string password) : base(networkHost,loginIds, password)
    {
    }

    [OneTimeSetUp]
    public override void OneTimeSetUp()
    {
        // The base setup runs first, and the archive entry written next reads login ids from
        // TestClients[0] and TestClients[1]. ChatArchiveSyncTest depends on this entry.
        base.OneTimeSetUp();
        // the users talked before: the archive of the fresh PBX stand-in lists a conversation to synchronize
        Pbx.State.ArchiveMessage(TestClients[1].LoginId, TestClients[0].LoginId, "Hello");
    }

    [OneTimeTearDown]
    public override void OneTimeTearDown()
    {
        base.OneTimeTearDown();
    }

    // Timeout(30000) is in milliseconds, so NUnit fails the per-test setup after 30 seconds;
    // TearDown carries the same limit.
    [SetUp,Timeout(30000)]
    public override async Task SetUp()
    {
       await base.SetUp();
    }

    [TearDown,Timeout(30000)]
    public override async Task TearDown()
    {
        await base.TearDown();
    }

    [Test]
    [NonParallelizable]
    [Order(1)]
    public override void LoginTest()
    {
        // Order(1) puts this inherited check ahead of every chat test in this fixture.
        base.LoginTest();
    }

    [Test]
    [NonParallelizable]
    [Order(2)]
    public async Task ChatArchiveSyncTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 1);
        // Waits on the first client for its archive sync, which has the conversation seeded in
        // OneTimeSetUp; the 20 is passed on to the helper as given.
        await TestClients[0].WaitForChatArchiveSync(20);

        Logger.Info("Done");
    }

    [Test]
    [NonParallelizable]
    [Order(3)]
    public async Task SimpleChatTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 2);

        var alice = TestClients[0];
        var bob = TestClients[1];

        // A GUID suffix makes each text unique, so a wait cannot match an older message with the
        // same wording.
        string challengeMessage = "Testing challenge " + Guid.NewGuid();
        string responseMessage = "Testing response " + Guid.NewGuid();

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(bob.JabberId));

        // open chat sessions
        Peer2PeerChatSession challengeSession = await alice.OpenPeer2PeerChatSessionAsync(bob.JabberId);
        Assert.NotNull(challengeSession);
        // The unread flag is cleared before anything is sent. A later true value can then come
        // only from Bob's reply.
        challengeSession.SetAllMessagesSeen();
        Assert.IsFalse(challengeSession.HasNewMessages);

        //send message from alice to bob
        var result = await alice.SendChatMessageAsync(bob.JabberId, challengeMessage, string.Empty);
        // A return value of 0 is what the test treats as a successful send; the same check follows
        // Bob's reply.
        Assert.AreEqual(0, result);

        // Bob must see exactly this text from Alice's id; a null result from the wait fails the
        // test.
        Assert.NotNull(await bob.WaitForChatMessage(alice.JabberId, challengeMessage, 20));

        var responseSession = await bob.OpenPeer2PeerChatSessionAsync(alice.JabberId);
        Assert.NotNull(responseSession);

        //send message from bob to alice
        result = await bob.SendChatMessageAsync(alice.JabberId, responseMessage, string.Empty)
            .ConfigureAwait(false);
        Assert.AreEqual(0, result);

        // Once Alice has received the reply, the session opened at the start must report unread
        // messages. Marking them seen must clear the flag again.
        Assert.NotNull(await alice.WaitForChatMessage(bob.JabberId, responseMessage, 20));

        //challenge session has new messages
        Assert.IsTrue(challengeSession.HasNewMessages);
        //challenge session set all messages seen
        challengeSession.SetAllMessagesSeen();
        Assert.IsFalse(challengeSession.HasNewMessages);

        // check that alice and bob have open chat sessions
        Assert.IsTrue((alice.Peer2PeerChatSessions.Count >= 1));
        // Each side must keep at least one one-to-one session in its session list after the
        // exchange.
        Assert.IsTrue((bob.Peer2PeerChatSessions.Count >= 1));

        Logger.Info("Done");
    }

    [Test]
    [NonParallelizable]
    [Order(4)]
    public async Task TemporaryMultiUserChatTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 3);

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        string challengeMessage = Guid.NewGuid().ToString();
        string responseMessage = Guid.NewGuid().ToString();

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(bob.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(charlie.JabberId));

        // create temporary multiUser chat and invite Bob and Charlie
        var subject = Guid.NewGuid().ToString();
        // Alice creates the room, so her session must be both owned and non-persistent. Bob and
        // Charlie only get it through the invitations that follow.
        MultiUserChatSession muc = await alice.CreateTemporaryMultiUserChatAsync(subject);
        Assert.IsTrue(alice.MultiUserChatSessions.Count > 0);
        Assert.IsTrue(muc.IsOwnMultiUserChat);
        Assert.IsFalse(muc.IsPersistentMultiUserChat);

        await muc.InviteToMultiUserChatSessionAsync(bob.JabberId);
        await muc.InviteToMultiUserChatSessionAsync(charlie.JabberId);

        // some time to get set up
        System.Threading.Thread.Sleep(5000);

        // The earlier five-second blocking sleep gives the invitations time to arrive before both
        // invitees' room lists are checked.
        Assert.IsTrue(bob.MultiUserChatSessions.Count > 0); // Bob has the muc in his muc list
        Assert.IsTrue(charlie.MultiUserChatSessions.Count > 0); // Charlie has the muc in his muc list

        List<ChatParticipant> participantsAtAlice = await muc.GetMultiUserChatParticipantsAsync();

        // Other room sessions may already exist from earlier tests, so the invitee's copy is
        // picked by the GUID subject.
        MultiUserChatSession? bobMultiUserChatSession = bob.MultiUserChatSessions.FirstOrDefault(multiUserChatSession => multiUserChatSession.Subject.Contains(subject));
        Assert.NotNull(bobMultiUserChatSession);

        MultiUserChatSession? charlieMultiUserChatSession = charlie.MultiUserChatSessions.FirstOrDefault(multiUserChatSession => multiUserChatSession.Subject.Contains(subject));
        Assert.NotNull(charlieMultiUserChatSession);

        var participantsAtBob = await bobMultiUserChatSession.GetMultiUserChatParticipantsAsync();
        var participantsAtCharlie = await charlieMultiUserChatSession.GetMultiUserChatParticipantsAsync();

        // Each client's participant list must hold exactly two entries, and the Find checks below
        // require those two to be the other clients. Each list therefore leaves out the client
        // that asked for it.
        Assert.AreEqual(2, participantsAtAlice.Count);
        Assert.AreEqual(2, participantsAtBob.Count);
        Assert.AreEqual(2, participantsAtCharlie.Count);

        Assert.NotNull(participantsAtAlice.Find(entry => entry.JabberId == bob.JabberId));
        Assert.NotNull(participantsAtAlice.Find(entry => entry.JabberId == charlie.JabberId));

        Assert.NotNull(participantsAtBob.Find(entry => entry.JabberId == alice.JabberId));
        Assert.NotNull(participantsAtBob.Find(entry => entry.JabberId == charlie.JabberId));

        Assert.NotNull(participantsAtCharlie.Find(entry => entry.JabberId == alice.JabberId));
        Assert.NotNull(participantsAtCharlie.Find(entry => entry.JabberId == bob.JabberId));


        // Alices posts a message
        var resultSend = await muc.SendChatMessageAsync(challengeMessage, string.Empty);
        // The room send returns 0 on success, like the one-to-one send.
        Assert.AreEqual(0, resultSend);

        // Expect  that Bob receives the send message from Alice
        Assert.NotNull(await bob.WaitForChatMessage(charlieMultiUserChatSession, alice.JabberId, challengeMessage, 20));

        // Expect that Charlie receives the send message from Alice
        Assert.NotNull(await charlie.WaitForChatMessage(charlieMultiUserChatSession, alice.JabberId, challengeMessage, 20));

        Logger.Info("Done");


    }


    [Test]
    [NonParallelizable]
    [Order(5)]
    public async Task PersistentMultiUserChatTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 3);

        var alice = TestClients[0];
        var bob = TestClients[1];
        var charlie = TestClients[2];

        string challengeMessage = Guid.NewGuid().ToString();
        string responseMessage = Guid.NewGuid().ToString();

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(bob.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(charlie.JabberId));

        string chatRoomName = Guid.NewGuid().ToString();
        string subject = Guid.NewGuid().ToString();

        // The room name and subject are fresh GUIDs, and all three clients pass the same pair.
        // Every resulting session is expected to report both owned and persistent, Bob's and
        // Charlie's included.
        MultiUserChatSession aliceMuc = await alice.CreateOrJoinPersistentMultiUserChatAsync(chatRoomName, subject);
        Assert.IsTrue(alice.MultiUserChatSessions.Count>0);
        Assert.IsTrue(aliceMuc.IsOwnMultiUserChat);
        Assert.IsTrue(aliceMuc.IsPersistentMultiUserChat);
        // some time to get set up
        System.Threading.Thread.Sleep(5000);

        MultiUserChatSession bobMultiUserChatSession = await bob.CreateOrJoinPersistentMultiUserChatAsync(chatRoomName, subject);
        Assert.IsTrue(bobMultiUserChatSession.IsOwnMultiUserChat);
        Assert.IsTrue(bobMultiUserChatSession.IsPersistentMultiUserChat);

        MultiUserChatSession charlieMultiUserChatSession = await charlie.CreateOrJoinPersistentMultiUserChatAsync(chatRoomName, subject);
        Assert.IsTrue(charlieMultiUserChatSession.IsOwnMultiUserChat);
        Assert.IsTrue(charlieMultiUserChatSession.IsPersistentMultiUserChat);

        // some time to get set up
        System.Threading.Thread.Sleep(5000);


        // After the second sleep, each of the three sessions must list the two other members. The
        // test ends by requiring Alice's destroy call for the room's bare JID to return true.
        List<ChatParticipant> participantsAtAlice = await aliceMuc.GetMultiUserChatParticipantsAsync();
        List<ChatParticipant> participantsAtBob = await bobMultiUserChatSession.GetMultiUserChatParticipantsAsync();
        List<ChatParticipant> participantsAtCharlie = await charlieMultiUserChatSession.GetMultiUserChatParticipantsAsync();

        Assert.AreEqual(2, participantsAtAlice.Count);
        Assert.AreEqual(2, participantsAtBob.Count);
        Assert.AreEqual(2, participantsAtCharlie.Count);

        // Alices posts a message
        var resultSend = await aliceMuc.SendChatMessageAsync(challengeMessage, string.Empty);
        // Receipt is matched against the PeerJabberId of Alice's room session, not alice.JabberId
        // as in the temporary room test.
        Assert.AreEqual(0, resultSend);

        // Expect  that Bob receives the send message from Alice
        Assert.NotNull(await bob.WaitForChatMessage(charlieMultiUserChatSession, aliceMuc.PeerJabberId, challengeMessage, 20));

        // Expect that Charlie receives the send message from Alice
        Assert.NotNull(await charlie.WaitForChatMessage(charlieMultiUserChatSession, aliceMuc.PeerJabberId, challengeMessage, 20));

        //Destroy muc by Alice
        Assert.IsTrue(await alice.DestroyPersistentMultiUserChatAsync(aliceMuc.RoomBareJid));

        Logger.Info("Done");


    }

    [Test]
    [NonParallelizable]
    [Order(6)]
    public async Task FileTransferTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 3);

        var alice = TestClients[0];
        var bob = TestClients[1];

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(bob.JabberId));

        int countOutFiles = 0;
        var aliceSession = await alice.OpenPeer2PeerChatSessionAsync(bob.JabberId);
        // DynamicData keeps the bound collection in step with the session's outgoing transfer
        // list. OnItemAdded counts each addition, and Subscribe starts the pipeline; the incoming
        // list below is wired the same way.
        aliceSession.ConnectOutgoingFileTransferList().Bind(out var outgoingFileTransferDetailsList).OnItemAdded(details => countOutFiles++).Subscribe();

        int countInFiles = 0;
        var bobSession = await bob.OpenPeer2PeerChatSessionAsync(alice.JabberId);
        bobSession.ConnectIncomingFileTransferList().Bind(out var incomingFileTransferDetailsList).OnItemAdded(details => countInFiles++).Subscribe();

        ReadOnlyObservableCollection<ChatMessage>? aliceChatMessages;
        aliceSession.Connect().Bind(out aliceChatMessages).Subscribe();

        ReadOnlyObservableCollection<ChatMessage>? bobChatMessages;
        bobSession.Connect().Bind(out bobChatMessages).Subscribe();

        // GetTempFileName creates an empty file with a unique name, and the GUID text written next
        // gives it known content.
        string localFileFullPath = System.IO.Path.GetTempFileName();

        var sendContent = Guid.NewGuid().ToString();
        await System.IO.File.WriteAllTextAsync(localFileFullPath, sendContent);


        var sendFileTransferDetails = await alice.SendFile(bob.JabberId, localFileFullPath);
        // Bob receives into the temp directory. The next assert needs a path distinct from Alice's
        // source file, so the size and content checks compare two different files.
        var receiveFileTransferDetails = await bob.ReceiveFile(alice.JabberId, System.IO.Path.GetTempPath(), 20);

        Assert.AreNotEqual(sendFileTransferDetails.LocalFileFullPath, receiveFileTransferDetails.LocalFileFullPath);

        // wait for file transfer completion
        bool done = false;
        // There is no iteration cap: the loop ends when either side reports Failed or both report
        // Complete, checking every 500 ms. After a failure break, the Complete asserts below fail.
        do
        {
            if (sendFileTransferDetails.Failed || receiveFileTransferDetails.Failed) break;

            done = sendFileTransferDetails.FileTransferStatus == FileTransferStatus.Complete &&
                   receiveFileTransferDetails.FileTransferStatus == FileTransferStatus.Complete;

            System.Threading.Thread.Sleep(500);
        } while (!done);


        // On success both sides report Complete at progress 100, and the Outgoing flag tells the
        // sending side from the receiving one.
        Assert.AreEqual(FileTransferStatus.Complete, sendFileTransferDetails.FileTransferStatus);
        Assert.AreEqual(100, sendFileTransferDetails.Progress);
        Assert.IsTrue(sendFileTransferDetails.Outgoing);

        Assert.AreEqual(FileTransferStatus.Complete, receiveFileTransferDetails.FileTransferStatus);
        Assert.AreEqual(100, receiveFileTransferDetails.Progress);
        Assert.IsFalse(receiveFileTransferDetails.Outgoing);

        var localFile1 = new System.IO.FileInfo(localFileFullPath);
        var localFile2 = new System.IO.FileInfo(receiveFileTransferDetails.LocalFileFullPath);

        // Equal lengths, then equal text, show that the received file holds what was sent.
        Assert.AreEqual(localFile1.Length, localFile2.Length);

        var receiveContent = await System.IO.File.ReadAllTextAsync(receiveFileTransferDetails.LocalFileFullPath);

        Assert.AreEqual(sendContent, receiveContent);

        // delete created files
        System.IO.File.Delete(localFileFullPath);
        System.IO.File.Delete(receiveFileTransferDetails.LocalFileFullPath);

        // Both temp files are deleted, and their absence is checked, so a rerun starts without
        // leftovers.
        Assert.IsFalse(System.IO.File.Exists(localFileFullPath));
        Assert.IsFalse(System.IO.File.Exists(receiveFileTransferDetails.LocalFileFullPath));

        // The counts require each transfer list to have gained exactly one entry. The lists must
        // also be empty again now, so the finished transfer has been removed from both.
        Assert.AreEqual(1, countOutFiles);
        Assert.AreEqual(1, countInFiles);

        Assert.AreEqual(0, outgoingFileTransferDetailsList.Count);
        Assert.AreEqual(0, incomingFileTransferDetailsList.Count);

        // First throws if no message matches, so a missing file-transfer notice fails the test
        // before NotNull runs. Alice's notice must be outbound, Bob's inbound.
        Assert.NotNull(aliceChatMessages.First(msg => msg.Outbound && msg.MessageText.Contains(System.IO.Path.GetFileName(localFileFullPath))));
        Assert.NotNull(bobChatMessages.First(msg => !msg.Outbound && msg.MessageText.Contains(System.IO.Path.GetFileName(receiveFileTransferDetails.LocalFileFullPath))));

        Logger.Info("Done");
    }

    [Test]
    [NonParallelizable]
    [Order(7)]
    public async Task FileTransferRejectTest()
    {
        Logger.Info("");

        Assert.IsTrue(TestClients.Count >= 3);

        var alice = TestClients[0];
        var bob = TestClients[1];

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        Assert.IsFalse(string.IsNullOrEmpty(bob.JabberId));

        string localFileFullPath = System.IO.Path.GetTempFileName();

        var sendContent = Guid.NewGuid().ToString();
        await System.IO.File.WriteAllTextAsync(localFileFullPath, sendContent);

        var sendFileTransferDetails = await alice.SendFile(bob.JabberId, localFileFullPath);
        // Bob refuses the offer instead of accepting it, so both transfer details are expected to
        // end as Refused.
        var receiveFileTransferDetails = await bob.RejectFile(alice.JabberId, 20);

        var aliceSession = await alice.OpenPeer2PeerChatSessionAsync(bob.JabberId);

        aliceSession.Connect().Bind(out var chatMessages).Subscribe();

        // wait for file transfer completion
        bool done = false;
        int count = 0;
        do
        {
            System.Threading.Thread.Sleep(500);

            // && binds tighter than ||, so the loop breaks only when a side has Failed with a
            // status other than Refused. A refusal marked Failed keeps the loop polling.
            if (sendFileTransferDetails.Failed && sendFileTransferDetails.FileTransferStatus != FileTransferStatus.Refused || receiveFileTransferDetails.Failed && receiveFileTransferDetails.FileTransferStatus != FileTransferStatus.Refused) break;

            done = sendFileTransferDetails.FileTransferStatus == FileTransferStatus.Refused &&
                   receiveFileTransferDetails.FileTransferStatus == FileTransferStatus.Refused;
            count++;
        } while (!done && count < 20);

        // The loop sleeps 500 ms before each check and is capped at 20 passes, about 10 seconds in
        // all. Reaching the cap leaves count at 20 and fails here.
        Assert.IsTrue(count < 20);

        Assert.AreEqual(FileTransferStatus.Refused, sendFileTransferDetails.FileTransferStatus);
        Assert.AreEqual(FileTransferStatus.Refused, receiveFileTransferDetails.FileTransferStatus);

        // delete created files
        System.IO.File.Delete(localFileFullPath);
        // A refusal leaves only the sender's temp file to remove. The refusal text must then
        // appear in Alice's chat flagged as outbound.
        Assert.IsFalse(System.IO.File.Exists(localFileFullPath));

        // the sender's chat tells of the refusal
        Assert.IsTrue((await alice.WaitForChatMessage(bob.JabberId, CYTEREN.Localization.LocalizationResource.ChatMessageFileTransferRefused, 20)).Outbound);

        Logger.Info("Done");
    }
}
