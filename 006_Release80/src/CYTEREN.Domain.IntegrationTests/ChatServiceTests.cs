using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;
using NUnit.Framework;

using PbxStandIn;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Chat between two users of the PBX stand-in through the chat service, which logs in as in the program: the UCI login
    /// hands it the connection settings.
    /// </summary>
    [TestFixture]
    public class ChatServiceTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly List<ChatService> _chatServices = new();
        private PbxData _data;
        private PbxServer _pbx;

        private static string PbxHost => TestContext.Parameters.Get("PbxHost", IPAddress.Loopback.ToString());

        [SetUp]
        public void SetUp()
        {
            _data = PbxData.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "users.json"));
            _pbx = PbxServer.Start(PbxHost, 0, _data, 0);
        }

        [TearDown]
        public void TearDown()
        {
            _chatServices.ForEach(chatService => chatService.Dispose());
            _chatServices.Clear();
            _pbx.Dispose();
        }

        [Test]
        public async Task MessageReachesThePeersSession()
        {
            var alice = await LoginAsync("alice");
            var bob = await LoginAsync("bob");

            var archiveSynchronizedOnArrival = false;
            var receiving = WaitForMessageAsync(bob.ConnectPeer2PeerChatSessions(), "Hello Bob", () => archiveSynchronizedOnArrival = bob.IsArchiveSynchronized);

            var chatSession = await alice.OpenPeer2PeerChatSessionAsync(JabberId("bob"));
            Assert.AreEqual(0, await chatSession.SendChatMessageAsync("Hello Bob"));

            var received = await receiving;
            Assert.IsFalse(received.Outbound);
            Assert.AreEqual(JabberId("alice"), received.PeerJabberId);
            Assert.IsFalse(archiveSynchronizedOnArrival, "the message came from the archive, not as it was sent");
        }

        [Test]
        public async Task GroupChatReachesBoth()
        {
            var alice = await LoginAsync("alice");
            var bob = await LoginAsync("bob");

            var chatRoom = await alice.CreateTemporaryMultiUserChatAsync("Lunch");
            await chatRoom.InviteToMultiUserChatSessionAsync(JabberId("bob"));
            Assert.AreEqual(0, await chatRoom.SendChatMessageAsync("Pizza?", null));

            var received = await WaitForMessageAsync(bob.ConnectMultiUserChatSessions(), "Pizza?");
            Assert.IsFalse(received.Outbound);
            Assert.AreEqual(JabberId("alice"), received.PeerJabberId);
            Assert.IsTrue((await WaitForMessageAsync(alice.ConnectMultiUserChatSessions(), "Pizza?")).Outbound);
        }

        private string JabberId(string loginId) => _data.Users.Single(user => user.LoginId == loginId).JabberId;

        private async Task<ChatService> LoginAsync(string loginId)
        {
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent });
            var uciConnectionService = new UciConnectionService(eventService);
            var restLoginService = new RestLoginService(eventService);
            var restUsersService = new RestUsersService(restLoginService, eventService, new RestPhoneNumbersService(restLoginService, eventService));
            var chatService = new ChatService(eventService, restUsersService, new UciGroupService(uciConnectionService, eventService));
            _chatServices.Add(chatService);

            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = _pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(_data.Users.Single(user => user.LoginId == loginId).Password)
            });

            await chatService.IsLoggedInChanged.FirstAsync(isLoggedIn => isLoggedIn).Timeout(Timeout);
            return chatService;
        }

        /// <summary>The message with the text, as soon as one of the chat sessions holds it.</summary>
        private static async Task<ChatMessage> WaitForMessageAsync<TChatSession>(IObservable<IChangeSet<TChatSession>> chatSessions, string messageText,
            Action onArrival = null)
            where TChatSession : BaseChatSession
        {
            return await chatSessions
                .MergeMany(chatSession => chatSession.Connect().ToCollection())
                .SelectMany(chatMessages => chatMessages.Where(chatMessage => chatMessage.MessageText == messageText))
                .FirstAsync()
                .Do(_ => onArrival?.Invoke())
                .Timeout(Timeout);
        }
    }
}
