/*
 * Runs chat checks against a live server, using the clients, login and per-test reset from the
 * shared base class; only the first client takes part in the chat tests. NUnit runs the tests in
 * their Order values, so login comes first and the chat tests rely on it. A failed login makes the
 * base SetUp end every later test as Inconclusive.
 */
using System.Threading.Tasks;
using NUnit.Framework;
using CYTEREN.Domain.Services.Chat;

namespace CYTEREN.Domain.IntegrationTests;

/// <summary>
/// The first argument is not used as the host itself: the base constructor looks it up as a
/// run-setting name and falls back to loopback. The three login IDs become three test clients.
/// </summary>
[TestFixture("192.168.47.104", new[] { "11", "12", "13" }, "password-placeholder")]
[NonParallelizable]
public class ChatTestsLight : IntegrationTestsBase
{
    public ChatTestsLight(string networkHost, string[] loginIds, string password)
        : base(networkHost, loginIds, password)
    {
    }

    #region Test Setup

    [OneTimeSetUp]
    public override void OneTimeSetUp()
    {
        base.OneTimeSetUp();
    }

    [OneTimeTearDown]
    public override void OneTimeTearDown()
    {
        base.OneTimeTearDown();
    }

    [SetUp]
    [Timeout(30000)]
    public override async Task SetUp()
    {
        await base.SetUp();
    }

    [TearDown]
    [Timeout(30000)]
    public override async Task TearDown()
    {
        await base.TearDown();
    }

    [Test]
    [NonParallelizable]
    [Order(1)]
    public override void LoginTest()
    {
        base.LoginTest();
    }

    [Test]
    [NonParallelizable]
    [Order(2)]
    public async Task ChatArchiveSyncTest()
    {
        Logger.Info("");
        Assert.IsTrue(TestClients.Count >= 1);
        // No assertion follows, so the test fails only if this wait throws.
        await TestClients[0].WaitForChatArchiveSync(20);
        Logger.Info("Done");
    }

    [Test]
    [NonParallelizable]
    [Order(4)]
    public async Task TemporaryMultiUserChatTest()
    {
        Logger.Info("");
        Assert.IsTrue(TestClients.Count >= 1);
        var alice = TestClients[0];
        var challengeMessage = Guid.NewGuid().ToString();

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        // New GUIDs for the room name and the message keep each run apart from rooms and messages
        // left by earlier runs.
        var roomName = Guid.NewGuid().ToString();
        var muc = await alice.CreateTemporaryMultiUserChatAsync(roomName);
        Assert.IsTrue(alice.MultiUserChatSessions.Count > 0);
        Assert.IsTrue(muc.IsOwnMultiUserChat);
        Assert.IsFalse(muc.IsPersistentMultiUserChat);
        // Blocks for five seconds before asking for participants; the test then requires an empty
        // participant list and a send result of 0.
        Thread.Sleep(5000);
        var participantIds = await muc.GetMultiUserChatParticipantsAsync();
        Assert.AreEqual(0, participantIds.Count);
        var result = await muc.SendChatMessageAsync(challengeMessage, string.Empty);
        Assert.AreEqual(0, result);
        Logger.Info("Done");
    }

    [Test]
    [NonParallelizable]
    [Order(5)]
    public async Task PersistentMultiUserChatTest()
    {
        Logger.Info("");
        Assert.IsTrue(TestClients.Count >= 1);
        var alice = TestClients[0];
        var challengeMessage = Guid.NewGuid().ToString();

        Assert.IsFalse(string.IsNullOrEmpty(alice.JabberId));
        var roomName = Guid.NewGuid().ToString();
        var roomId = Guid.NewGuid().ToString();
        var aliceMuc = await alice.CreateOrJoinPersistentMultiUserChatAsync(roomName, roomId);
        Assert.IsTrue(alice.MultiUserChatSessions.Count > 0);
        Assert.IsTrue(aliceMuc.IsOwnMultiUserChat);
        Assert.IsTrue(aliceMuc.IsPersistentMultiUserChat);
        Thread.Sleep(5000);
        var participantIds = await aliceMuc.GetMultiUserChatParticipantsAsync();
        Assert.AreEqual(0, participantIds.Count);
        var result = await aliceMuc.SendChatMessageAsync(challengeMessage, string.Empty);
        Assert.AreEqual(0, result);
        // Only the persistent room is destroyed at the end, by its bare JID, and that call must
        // return true; if an earlier assertion fails, the room stays in place.
        Assert.IsTrue(await alice.DestroyPersistentMultiUserChatAsync(aliceMuc.RoomBareJid));
        Logger.Info("Done");
    }

    #endregion
}
