using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;

using Moq;
using NUnit.Framework;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Connection.Models;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Login, logout, own presence, the signal number and the user search of the newer services, over the UCI login to the PBX stand-in.
    /// </summary>
    [TestFixture]
    public class OneHubConnectionTests : PbxStandInTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Test]
        public async Task LoginAndLogout()
        {
            var alice = new Client();
            var connectionStatus = await alice.LoginAsync(PbxHost, Pbx.Port, "alice", "alice");

            Assert.AreEqual(ConnectionState.Connected, connectionStatus.State);
            // The first status that arrives after login is expected to be the authenticated one.
            // It carries the connection id of the settings this client logged in with.
            var authenticated = await alice.Connection.ServicesConnectionStatusChanged.FirstAsync().Timeout(Timeout);
            Assert.AreEqual(OneHubServiceConnectionState.RecvAuthenticated, authenticated.ServicesConnectionState);
            Assert.AreEqual(alice.ConnectionId, authenticated.ConnectionId);

            // The services count as connected only after the login permission has been passed on.
            alice.Connection.UpdateHasGrpcPermission(await alice.Me.HasLoginPermissionAsync());
            Assert.IsTrue(alice.Connection.ServicesConnected());
            Assert.IsTrue(alice.Authentication.HasCachedOAuthToken());

            // After logout the services report a disconnected state and the cached OAuth token is
            // gone.
            await alice.Authentication.LogoutAsync(true, true);

            var loggedOut = await alice.Connection.ServicesConnectionStatusChanged.FirstAsync(status => !status.Connected).Timeout(Timeout);
            Assert.AreEqual(OneHubServiceConnectionState.DisconnectedOrReconnectFailed, loggedOut.ServicesConnectionState);
            Assert.IsFalse(alice.Connection.ServicesConnected());
            Assert.IsFalse(alice.Authentication.HasCachedOAuthToken());
        }

        [Test]
        public async Task WrongPasswordIsRefused()
        {
            var alice = new Client();
            var connectionStatus = await alice.LoginAsync(PbxHost, Pbx.Port, "alice", "wrong");

            Assert.IsTrue(connectionStatus.IsDisconnected);
            // A wrong password leaves the client disconnected with UserDataInvalid, and no token
            // is cached.
            Assert.AreEqual(ConnectionStateCode.UserDataInvalid, connectionStatus.Error);
            Assert.IsFalse(alice.Authentication.HasCachedOAuthToken());
        }

        [Test]
        public async Task OwnPresenceIsSeenByAnotherUser()
        {
            var alice = new Client();
            var bob = new Client();
            await alice.LoginAsync(PbxHost, Pbx.Port, "alice", "alice");
            await bob.LoginAsync(PbxHost, Pbx.Port, "bob", "bob");
            var aliceUser = await alice.Me.UserChanged.FirstAsync().Timeout(Timeout);
            // The second client subscribes by the first user's id, which it takes from that user's
            // own first UserChanged value.
            var alicePresence = await bob.Presence.SubscribeUserPresenceStateAsync(aliceUser.Id);
            Assert.AreEqual(OneHubChatState.Available, alicePresence.ChatState);

            await alice.Me.SetDoNotDisturbAsync(true);
            await alice.Me.SetChatPresenceMessageAsync("In a meeting");

            Assert.IsTrue(await alicePresence.DoNotDisturbChanged.FirstAsync(doNotDisturb => doNotDisturb).Timeout(Timeout));
            // FirstAsync skips the empty message that may come first and waits for one with text.
            Assert.AreEqual("In a meeting", await alicePresence.ChatStateMessageChanged.FirstAsync(message => message.Length > 0).Timeout(Timeout));

            await alice.Authentication.LogoutAsync(true, true);

            // After logout the observed user's chat state moves away from Available, and it must
            // end as Unavailable.
            Assert.AreEqual(OneHubChatState.Unavailable,
                await alicePresence.ChatStateChanged.FirstAsync(chatState => chatState != OneHubChatState.Available).Timeout(Timeout));
        }

        [Test]
        public async Task UsersAreFoundByNameOrNumber()
        {
            var alice = new Client();
            await alice.LoginAsync(PbxHost, Pbx.Port, "alice", "alice");

            var byName = await alice.Users.SearchUsersAsync("bob", OneHubUserSearchType.UserNumber, OneHubUserSearchType.Name);
            var byNumber = await alice.Users.SearchUsersAsync("203", OneHubUserSearchType.UserNumber, OneHubUserSearchType.Name);
            // The number 203 does not match when only names are searched, so the result is empty.
            var byNameOnly = await alice.Users.SearchUsersAsync("203", OneHubUserSearchType.Name);
            // Searching by number with the leading digits "20" is expected to find all three
            // users.
            var byFirstDigits = await alice.Users.SearchUsersAsync("20", OneHubUserSearchType.UserNumber);

            Assert.AreEqual("Bob Example", byName.Single().Name);
            Assert.AreEqual("202", byName.Single().InternalPhoneNumber.SubscriberNumber);
            Assert.AreEqual("Charlie", byNumber.Single().FirstName);
            Assert.IsEmpty(byNameOnly);
            CollectionAssert.AreEquivalent(new[] { "Alice", "Bob", "Charlie" }, byFirstDigits.Select(user => user.FirstName));
        }

        [Test]
        public async Task ChosenSignalNumberIsWhatTheCalledUserSees()
        {
            var alice = new Client();
            var bob = new Client();
            await alice.LoginAsync(PbxHost, Pbx.Port, "alice", "alice");
            await bob.LoginAsync(PbxHost, Pbx.Port, "bob", "bob");
            var signalNumbers = await alice.Me.ConnectSignalPhoneNumbers().ToCollection().FirstAsync(numbers => numbers.Count > 0).Timeout(Timeout);
            // The first non-empty snapshot of the signal numbers must hold exactly 201 and 250, in
            // any order.
            CollectionAssert.AreEquivalent(new[] { "201", "250" }, signalNumbers.Select(number => number.PhoneNumber.Id));

            await alice.Me.SetSignalPhoneNumberAsync("250");
            // Waits until the UCI call service is connected before it places the call.
            await alice.Calls.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            await alice.Calls.PlaceCallWithPhoneAsync("202", "SIP/201");

            var bobsId = (await bob.Me.UserChanged.FirstAsync().Timeout(Timeout)).Id;
            // Every 100 ms a new telephony-details request is started. The first non-empty answer
            // is the call ringing at the second user, which must show 250, the chosen signal
            // number.
            var ringing = await Observable.Interval(TimeSpan.FromMilliseconds(100))
                .SelectMany(_ => bob.Presence.GetTelephonyDetails(bobsId, PresenceTarget.User))
                .FirstAsync(details => details.Count > 0).Timeout(Timeout);
            Assert.AreEqual("250", ringing.Single().Number);
        }

        /// <summary>
        /// One user's program: the older UCI services and the newer services built on them.
        /// </summary>
        private sealed class Client
        {
            /// <summary>
            /// All services of one client share one event service and one UCI connection.
            /// </summary>
            public Client()
            {
                var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent });
                var uciConnectionService = new UciConnectionService(eventService);
                var uciAccountService = new UciAccountService(uciConnectionService, eventService);
                var uciUserStateService = new UciUserStateService(uciConnectionService, eventService);
                Connection = new OneHubConnectionService(eventService);
                // The token file name includes the client's connection id, so two clients in one
                // test do not share a cached token.
                Authentication = new AuthenticationService(uciConnectionService, null, Connection, Mock.Of<IPhoneService>(),
                    Path.Combine(Path.GetTempPath(), $"token-{ConnectionId}.xml"));
                Me = new OneHubMeService(uciConnectionService, uciAccountService, uciUserStateService,
                    new UciPhoneService(uciConnectionService, eventService));
                Presence = new OneHubPresenceService(uciUserStateService, null, Me);
                Users = new OneHubUserService(uciAccountService, uciUserStateService);
                Calls = new UciCallService(uciConnectionService, eventService);
            }

            /// <summary>
            /// A new GUID per client. Login uses it as the connection id, and the token file is
            /// named after it.
            /// </summary>
            public string ConnectionId { get; } = Guid.NewGuid().ToString();

            public OneHubConnectionService Connection { get; }

            public AuthenticationService Authentication { get; }

            public OneHubMeService Me { get; }

            public OneHubPresenceService Presence { get; }

            public OneHubUserService Users { get; }

            public UciCallService Calls { get; }

            /// <summary>
            /// Login reuses the client's connection id, which the authenticated status in
            /// LoginAndLogout is checked against.
            /// </summary>
            public async Task<ConnectionStatus> LoginAsync(string host, int uciPort, string loginId, string password) =>
                await Authentication.LoginAsync(new ConnectionSettings(ConnectionId, host)
                {
                    UciPort = uciPort,
                    LoginId = loginId,
                    Password = PasswordEncryption.StringToSecureString(password)
                }, false, false);
        }
    }
}
