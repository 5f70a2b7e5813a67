using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Moq;

using NUnit.Framework;

using PbxStandIn;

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
    /// REST login to the PBX stand-in, as the program logs in after the UCI login.
    /// </summary>
    [TestFixture]
    public class RestLoginTests
    {
        private PbxServer _pbx;

        private static string PbxHost => TestContext.Parameters.Get("PbxHost", IPAddress.Loopback.ToString());

        [SetUp]
        public void SetUp()
        {
            _pbx = PbxServer.Start(PbxHost, 0, PbxData.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "users.json")), 0);
        }

        [TearDown]
        public void TearDown()
        {
            _pbx.Dispose();
        }

        [Test]
        public async Task UciLoginLogsInToRestAndReadsOwnUser()
        {
            var eventService = new EventService(new List<EventType>());
            var restLoginService = new RestLoginService(eventService);
            var restUsersService = new RestUsersService(restLoginService, eventService);

            new UciConnectionService(eventService).Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = _pbx.Port,
                LoginId = "alice",
                Password = PasswordEncryption.StringToSecureString("alice")
            });

            Assert.AreEqual("Alice Example", await restUsersService.GetOwnNameAsync());
        }

        [Test]
        public async Task WrongPasswordFailsAndInterruptsUciLogin()
        {
            var enqueued = new List<EventBase>();
            var eventService = new Mock<IEventService>();
            eventService.Setup(e => e.Enqueue(It.IsAny<EventBase>())).Callback<EventBase>(enqueued.Add);
            var restLoginService = new RestLoginService(eventService.Object);

            await restLoginService.OnEventReceived(new RestHttpConfigurationEvent($"http://{PbxHost}:{_pbx.State.WebPort}/rest/", "alice",
                PasswordEncryption.StringToSecureString("wrong")));

            var failed = enqueued.OfType<RestConnectionStateEvent>().Last();
            Assert.AreEqual(RestConnectionState.RestConnectionStateFailed, failed.ConnectionState);
            Assert.AreEqual(400, failed.ErrorCode);
            Assert.AreEqual(10007, enqueued.OfType<InterruptUciConnectionEvent>().Single().InterruptCode);
        }
    }
}
