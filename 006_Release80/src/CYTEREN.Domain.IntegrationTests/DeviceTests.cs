using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

using DynamicData;

using NUnit.Framework;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Audio.Models;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.SipDevice;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The devices of the newer layer on the PBX stand-in: the ringer rings while a call rings at the soft phone, and a
    /// soft phone that another client of the user registers again counts as registered elsewhere.
    /// </summary>
    [TestFixture]
    public class DeviceTests : PbxStandInTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Filled by Login and emptied by disposal in TearDown. It holds the services of every
        /// login made during a test, including logins whose result the test does not keep.
        /// </summary>
        private readonly List<IDisposable> _services = new();

        [SetUp]
        public void SetUp()
        {
            SipService.InitializeSipStack();
        }

        [TearDown]
        public void TearDown()
        {
            // Services are disposed while the SIP stack is still initialized, and the stack is
            // shut down only after that.
            _services.ForEach(service => service.Dispose());
            SipService.UnInitializeSipStack();
        }

        [Test]
        public async Task RingerRingsTheInternalRingtoneWhileACallRingsAtTheSoftPhone()
        {
            var (eventService, uciConnectionService, uciPhoneService, sipService) = Login("alice");
            // The external ringtone file is configured, yet an internal caller is expected to
            // bring up the internal "Ringing.wav" below.
            var ringer = new RingerService(eventService) { UseRinging = true, RingingExternalFileName = "/external.wav" };
            ringer.AddRingtone("/external.wav");
            var uciCallService = new UciCallService(uciConnectionService, eventService);
            var restUsersService = new RestUsersService(new RestLoginService(eventService), eventService);
            var phoneService = new PhoneService(eventService, uciConnectionService, uciCallService,
                new UciConferenceService(uciConnectionService, eventService),
                new UciCallCompletionBusySubscriberService(uciConnectionService, eventService),
                null, new UciUserStateService(uciConnectionService, eventService), sipService,
                new PhoneNumberConverterService(false, eventService, restUsersService), restUsersService);
            // The calling user logs in without a soft phone, so it needs no SIP service of its
            // own.
            var bob = Login("bob", false);
            var bobCalls = new UciCallService(bob.UciConnectionService, bob.EventService);
            await bobCalls.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            await uciCallService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
            var alice = Pbx.State.Users.Single(user => user.Data.LoginId == "alice");
            Assert.IsTrue(await WaitUntilAsync(() => alice.SoftPhone != null && uciPhoneService.OwnSoftPhoneId != null));
            // Making the soft phone primary is what lets the incoming call ring there and start
            // the ringer.
            await uciPhoneService.SetPrimaryPhoneIdAsync(uciPhoneService.OwnSoftPhoneId);

            // The subscription starts before the call is placed, so the ringtone change cannot be
            // missed. ToTask subscribes at once.
            var ringing = ringer.PlayingRingtoneChanged.FirstAsync(ringtone => ringtone != null).Timeout(Timeout).ToTask();
            await bobCalls.PlaceCallWithPhoneAsync("201", string.Empty);
            Ringtone ringtone = await ringing;
            Assert.AreEqual("Ringing.wav", ringtone.FilePath);

            var stopped = ringer.PlayingRingtoneChanged.FirstAsync(playing => playing == null).Timeout(Timeout).ToTask();
            // Waits for the first call group to show up in the phone service, which is the
            // incoming call. Its primary participant is then hung up.
            var aliceGroup = await phoneService.Connect().ToCollection().Select(groups => groups.FirstOrDefault()).FirstAsync(group => group != null).Timeout(Timeout);
            phoneService.HangupCall(aliceGroup.PrimaryCallParticipant.CallParticipantId);
            await stopped;
        }

        [Test]
        public async Task SoftPhoneRegisteredByAnotherClientOfTheUserIsRegisteredElsewhere()
        {
            var first = Login("alice");
            var registeredElsewhere = 0;
            // Interlocked keeps the count correct when notifications arrive on other threads.
            new OneHubSipDeviceService(first.UciPhoneService).SipDeviceRegisteredElsewhere.Subscribe(_ => Interlocked.Increment(ref registeredElsewhere));
            Assert.IsTrue(await WaitUntilAsync(() => first.UciPhoneService.OwnSoftPhoneId != null));
            // Gives any notification about the user's own first registration time to arrive. The
            // count must still be 0 afterwards.
            await Task.Delay(500);
            Assert.AreEqual(0, registeredElsewhere, "the own registration");

            // The same user logs in a second time, which registers its soft phone again. That
            // second registration is expected to raise exactly one notification on the first
            // client.
            Login("alice");

            Assert.IsTrue(await WaitUntilAsync(() => registeredElsewhere == 1));
        }

        /// <summary>Logs the user in (with the soft phone unless not wanted), on an event service of its own.</summary>
        private (EventService EventService, UciConnectionService UciConnectionService, UciPhoneService UciPhoneService, SipService SipService) Login(
            string loginId, bool useSoftPhone = true)
        {
            // Each login gets its own event service, so the events of different users stay
            // separate.
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent });
            var uciConnectionService = new UciConnectionService(eventService);
            var uciPhoneService = new UciPhoneService(uciConnectionService, eventService);
            var sipService = useSoftPhone ? new SipService(eventService) : null;
            _services.Add(uciPhoneService);
            _services.Add(sipService ?? (IDisposable)uciPhoneService);
            // The password given is the login id itself, turned into a SecureString.
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = loginId,
                Password = PasswordEncryption.StringToSecureString(loginId),
                UseSoftPhone = useSoftPhone
            });
            return (eventService, uciConnectionService, uciPhoneService, sipService);
        }

        private static async Task<bool> WaitUntilAsync(Func<bool> condition)
        {
            // Checks the condition first, then sleeps 50 ms per round. It gives up once the summed
            // delays pass Timeout, so a condition that stays false returns false after about 201
            // checks. The count covers only the delays, not the time the checks take.
            for (var waited = TimeSpan.Zero; !condition(); waited += TimeSpan.FromMilliseconds(50))
            {
                if (waited > Timeout)
                {
                    return false;
                }

                await Task.Delay(50);
            }

            return true;
        }
    }
}
