using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Moq;

using NUnit.Framework;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Refused logins to the PBX stand-in, through the UCI connection service and the REST login, as the program logs in
    /// (the successful login is the LoginTest of the integration test fixtures).
    /// </summary>
    [TestFixture]
    public class UciConnectionTests : PbxStandInTests
    {
        private static readonly TimeSpan LoginTimeout = TimeSpan.FromSeconds(10);

        [Test]
        public async Task WrongPasswordIsRefused()
        {
            var uciConnectionService = Login("alice", "wrong");

            Assert.IsTrue(await uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateFailedAuthentication, LoginTimeout));
            Assert.IsNull(uciConnectionService.UciProxy);
        }

        [Test]
        public async Task WrongRestPasswordFailsAndInterruptsUciLogin()
        {
            var enqueued = new List<EventBase>();
            var eventService = new Mock<IEventService>();
            // Every event the login service enqueues is recorded in order, so the test can read
            // them after the awaited call without running a real event loop.
            eventService.Setup(e => e.Enqueue(It.IsAny<EventBase>())).Callback<EventBase>(enqueued.Add);
            var restLoginService = new RestLoginService(eventService.Object);

            await restLoginService.OnEventReceived(new RestHttpConfigurationEvent($"http://{PbxHost}:{Pbx.State.WebPort}/rest/", "alice",
                PasswordEncryption.StringToSecureString("wrong")));

            // Only the last connection state event is checked, so earlier states do not matter; it
            // must report failure with code 400, and the interrupt event must occur exactly once,
            // with code 10007.
            var failed = enqueued.OfType<RestConnectionStateEvent>().Last();
            Assert.AreEqual(RestConnectionState.RestConnectionStateFailed, failed.ConnectionState);
            Assert.AreEqual(400, failed.ErrorCode);
            Assert.AreEqual(10007, enqueued.OfType<InterruptUciConnectionEvent>().Single().InterruptCode);
        }

        private UciConnectionService Login(string loginId, string password)
        {
            // Each login gets its own EventService for UCI connection state events; the method
            // returns without waiting, so callers poll the result with WaitForUciConnectionState.
            var uciConnectionService = new UciConnectionService(new EventService(new List<EventType> { EventType.UciConnectionStateEvent }));
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(password)
            });

            return uciConnectionService;
        }
    }
}
