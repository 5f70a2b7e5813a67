using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using NUnit.Framework;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The soft phone: a login with the soft phone registers the SIP account that the PBX hands out, a logout unregisters it.
    /// </summary>
    [TestFixture]
    public class SipServiceTests : PbxStandInTests, IEventReceiver
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// OnEventReceived fills this collection on the event side and the test thread drains it.
        /// TryTake blocks for up to Timeout, so a missing event fails the test after ten seconds
        /// instead of hanging it.
        /// </summary>
        private readonly BlockingCollection<SipRegistrationStateEvent> _registrationEvents = new();

        public List<EventType> EventTypes { get; } = new() { EventType.SipRegistrationStateEvent };

        [SetUp]
        public void SetUp()
        {
            SipService.InitializeSipStack();
        }

        [TearDown]
        public void TearDown()
        {
            SipService.UnInitializeSipStack();
        }

        [Test]
        public async Task SoftPhoneRegistersOnLoginAndUnregistersOnLogout()
        {
            var eventService = new EventService(new List<EventType>());
            eventService.Register(this);
            var uciConnectionService = new UciConnectionService(eventService);
            using var uciPhoneService = new UciPhoneService(uciConnectionService, eventService);
            using var sipService = new SipService(eventService);

            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = "alice",
                Password = PasswordEncryption.StringToSecureString("alice"),
                UseSoftPhone = true
            });
            Assert.IsTrue(await uciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedIn, Timeout));
            // The first registration event taken after login must report registered, and the next
            // one, taken after logout, must report unregistered, so the order in which the events
            // arrive matters.
            Assert.IsTrue(_registrationEvents.TryTake(out var registered, Timeout));
            Assert.IsTrue(registered.IsRegistered);

            uciConnectionService.Logout(false);
            Assert.IsTrue(_registrationEvents.TryTake(out var unregistered, Timeout));
            Assert.IsFalse(unregistered.IsRegistered);
        }

        public Task OnEventReceived(EventBase eventBase)
        {
            _registrationEvents.Add((SipRegistrationStateEvent)eventBase);
            return Task.CompletedTask;
        }

        public void CleanUpData(bool userChanged)
        {
        }
    }
}
