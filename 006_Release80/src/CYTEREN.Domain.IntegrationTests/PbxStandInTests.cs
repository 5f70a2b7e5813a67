using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using NUnit.Framework;

using PbxStandIn;

using Splat;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Tests against the PBX stand-in: it is started for each test on a free port of the host the run settings name,
    /// with the users of its data file.
    /// </summary>
    public abstract class PbxStandInTests
    {
        protected PbxServer Pbx { get; private set; }

        protected static string PbxHost => TestContext.Parameters.Get("PbxHost", IPAddress.Loopback.ToString());

        [SetUp]
        public void StartPbx()
        {
            Pbx = PbxServer.Start(PbxHost, 0, PbxData.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "users.json")), 0);
        }

        /// <summary>Logs alice in over UCI; her event and connection services are registered in the resolver.</summary>
        protected async Task<(EventService EventService, UciConnectionService UciConnectionService)> LogInAliceAsync(TimeSpan timeout)
        {
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent });
            var uciConnectionService = new UciConnectionService(eventService);
            // These constants are what later lookups of the two interfaces return, so anything
            // resolved afterwards works on this login.
            Locator.CurrentMutable.RegisterConstant<IEventService>(eventService);
            Locator.CurrentMutable.RegisterConstant<IUciConnectionService>(uciConnectionService);
            await LogInAsync(uciConnectionService, "alice", timeout);
            return (eventService, uciConnectionService);
        }

        /// <summary>Logs the user in over UCI (password = login).</summary>
        protected async Task LogInAsync(UciConnectionService uciConnectionService, string loginId, TimeSpan timeout)
        {
            // Login only starts the connection. The wait below decides whether the test passes.
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(loginId)
            });
            // A false result means the logged-in state was not reached within the timeout.
            Assert.IsTrue(await uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedIn, timeout));
        }

        [TearDown]
        public void StopPbx()
        {
            // Disposing after every test frees the port and drops the PBX state. NUnit runs a
            // derived fixture's TearDown before this one, so the program is ended before the PBX
            // stops.
            Pbx.Dispose();
        }
    }
}
