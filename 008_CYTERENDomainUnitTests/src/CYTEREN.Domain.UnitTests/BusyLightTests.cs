/*
 * Pins the truth table of BusyLightService.CombinedBusyLightState, which reduces phone audio
 * state, the user's telephony state and an ACD-call flag to one BusyLightMode. In the cases
 * checked, active audio wins over everything else, then the telephony state picks the colour and
 * blink pattern. A change to the rule order in the service shows up here as a changed mode.
 */
using NUnit.Framework;
using SolvaRia.BusyLight;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Various;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class BusyLightTests
    {
        [Test]
        public void TestCombinedBusyLightState()
        {
            // Every row with PhoneAudioState.Active expects SteadyRed, whatever the telephony
            // state (even NoOpenCalls) and whatever the ACD flag.
            Assert.AreEqual(BusyLightMode.SteadyRed, BusyLightService.CombinedBusyLightState(PhoneAudioState.Active, TelephonyUserState.Talking,   acdCallActive: true));
            Assert.AreEqual(BusyLightMode.SteadyRed, BusyLightService.CombinedBusyLightState(PhoneAudioState.Active, TelephonyUserState.Talking,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.SteadyRed, BusyLightService.CombinedBusyLightState(PhoneAudioState.Active, TelephonyUserState.HasActiveCall,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.SteadyRed, BusyLightService.CombinedBusyLightState(PhoneAudioState.Active, TelephonyUserState.Ringing,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.SteadyRed, BusyLightService.CombinedBusyLightState(PhoneAudioState.Active, TelephonyUserState.NoOpenCalls,   acdCallActive: false));
            // Without active audio, Talking gives SteadyBlue, both while ringing audio plays and
            // with no audio at all.
            Assert.AreEqual(BusyLightMode.SteadyBlue, BusyLightService.CombinedBusyLightState(PhoneAudioState.PlayingRinging, TelephonyUserState.Talking,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.SteadyBlue, BusyLightService.CombinedBusyLightState(PhoneAudioState.None, TelephonyUserState.Talking,   acdCallActive: false));
            // An active call that is not Talking blinks orange fast, and a held call blinks orange
            // slow; audio None and PlayingRinging give the same mode here.
            Assert.AreEqual(BusyLightMode.BlinkingOrangeFast,   BusyLightService.CombinedBusyLightState(PhoneAudioState.PlayingRinging, TelephonyUserState.HasActiveCall,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.BlinkingOrangeFast,   BusyLightService.CombinedBusyLightState(PhoneAudioState.None,           TelephonyUserState.HasActiveCall,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.BlinkingOrangeSlow,    BusyLightService.CombinedBusyLightState(PhoneAudioState.PlayingRinging, TelephonyUserState.HasCallOnHold,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.BlinkingOrangeSlow,    BusyLightService.CombinedBusyLightState(PhoneAudioState.None,           TelephonyUserState.HasCallOnHold,   acdCallActive: false));
            // Ringing gives BlinkingBlueSlow with the ACD flag off. The next row, with audio None
            // and the ACD flag on, expects BlinkingBlueOrange, so the flag changes the ringing
            // pattern.
            Assert.AreEqual(BusyLightMode.BlinkingBlueSlow, BusyLightService.CombinedBusyLightState(PhoneAudioState.PlayingRinging, TelephonyUserState.Ringing,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.BlinkingBlueOrange,    BusyLightService.CombinedBusyLightState(PhoneAudioState.None, TelephonyUserState.Ringing,   acdCallActive: true));
            // NoOpenCalls turns the light off even when the ACD flag is true, so the flag alone
            // does not light it.
            Assert.AreEqual(BusyLightMode.Off, BusyLightService.CombinedBusyLightState(PhoneAudioState.PlayingRinging, TelephonyUserState.NoOpenCalls,   acdCallActive: false));
            Assert.AreEqual(BusyLightMode.Off, BusyLightService.CombinedBusyLightState(PhoneAudioState.None, TelephonyUserState.NoOpenCalls,   acdCallActive: true));
        }

    }
}
