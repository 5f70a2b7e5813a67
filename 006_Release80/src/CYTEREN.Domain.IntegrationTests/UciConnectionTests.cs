using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using NUnit.Framework;

using PbxStandIn;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Login to the PBX stand-in through the UCI connection service, as the program logs in.
    /// </summary>
    [TestFixture]
    public class UciConnectionTests
    {
        private static readonly TimeSpan LoginTimeout = TimeSpan.FromSeconds(10);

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
        public async Task LoginReachesLoggedInState()
        {
            var uciConnectionService = Login("alice", "alice");

            Assert.IsTrue(await uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedIn, LoginTimeout));
            Assert.IsNotNull(uciConnectionService.UciProxy);
        }

        [Test]
        public async Task WrongPasswordIsRefused()
        {
            var uciConnectionService = Login("alice", "wrong");

            Assert.IsTrue(await uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateFailedAuthentication, LoginTimeout));
            Assert.IsNull(uciConnectionService.UciProxy);
        }

        private UciConnectionService Login(string loginId, string password)
        {
            var uciConnectionService = new UciConnectionService(new EventService(new List<EventType> { EventType.UciConnectionStateEvent }));
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = _pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(password)
            });

            return uciConnectionService;
        }
    }
}
