using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;

using NUnit.Framework;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Calls and redirects between users of the PBX stand-in, through the phone and redirect services as the program joins them.
    /// </summary>
    [TestFixture]
    public class PhoneCallTests : PbxStandInTests
    {
        /// <summary>
        /// Bounds every wait in the fixture; an Rx Timeout raises a TimeoutException, so a missing
        /// event fails the test after 10 seconds instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Test]
        public async Task RedirectIsSetAndCallsGoToItsDestination()
        {
            var alice = await LoginAsync("alice");
            var bob = await LoginAsync("bob");
            var charlie = await LoginAsync("charlie");

            // Redirect settings can load after login: ToCollection emits the whole set on every
            // change, and FirstAsync takes the first snapshot that holds an Always setting.
            var always = await bob.Redirects.Connect().ToCollection()
                .Select(settings => settings.FirstOrDefault(setting => setting.UciRedirectType == UciRedirectSettingType.Always))
                .FirstAsync(setting => setting != null).Timeout(Timeout);
            await bob.Redirects.SetRedirectSettingAsync(always, "203", UciRedirectSettingDestinationType.Number, "203", null, 0, true);

            // Waits on the setting object itself, so its Destination is read only after the
            // service has applied the change to it.
            await always.IsEnabledChanged.FirstAsync(isEnabled => isEnabled).Timeout(Timeout);
            Assert.AreEqual("203", always.Destination);

            alice.Phone.PlaceCallWithPhone("202", string.Empty, PhoneNumberSource.IsUserInput);

            // The call group must reach charlie's phone with 202 as forwarder, so it came through
            // the redirect, not as a direct call.
            var charlieGroup = await WaitForCallGroupAsync(charlie.Phone, UciCallState.CallStateRinging);
            Assert.AreEqual("201", charlieGroup.PrimaryCallParticipant.PeerNumber);
            Assert.AreEqual("202", charlieGroup.PrimaryCallParticipant.ForwarderNumber);
        }

        /// <summary>The first call group of the phone service that reaches the state.</summary>
        private static async Task<CallGroup> WaitForCallGroupAsync(IPhoneService phoneService, UciCallState uciCallState)
        {
            // Each new snapshot of call groups is mapped to one merged stream of state changes.
            // Switch drops the previous snapshot's stream, so only groups still present are
            // watched, and FirstAsync returns the first group whose state equals the requested
            // one.
            return await phoneService.Connect().ToCollection()
                .Select(callGroups => callGroups.Select(callGroup => callGroup.UciCallStateChanged
                    .Where(state => state == uciCallState).Select(_ => callGroup)).Merge())
                .Switch()
                .FirstAsync().Timeout(Timeout);
        }

        /// <summary>Logs the user in with the services the phone service needs, each on the user's own event service.</summary>
        private async Task<(PhoneService Phone, UciRedirectService Redirects)> LoginAsync(string loginId)
        {
            // Each user has an event service of their own, so events of one login do not reach the
            // services of another. Nothing here is registered in the Locator.
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent, EventType.RestConnectionStateEvent });
            var restUsersService = new RestUsersService(new RestLoginService(eventService), eventService);
            var uciConnectionService = new UciConnectionService(eventService);
            var uciCallService = new UciCallService(uciConnectionService, eventService);
            var uciRedirectService = new UciRedirectService(uciConnectionService, eventService);
            var phoneService = new PhoneService(eventService, uciConnectionService, uciCallService,
                new UciConferenceService(uciConnectionService, eventService),
                new UciCallCompletionBusySubscriberService(uciConnectionService, eventService),
                null,
                new UciUserStateService(uciConnectionService, eventService), null,
                new PhoneNumberConverterService(false, eventService, restUsersService), restUsersService);

            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(loginId)
            });
            // Both services are awaited, because the test uses the redirect service and then the
            // call service right after this method returns.
            await uciCallService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            await uciRedirectService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);

            return (phoneService, uciRedirectService);
        }
    }
}
