/*
 * Checks how AudioDevice.MergeConfiguredAndAvailableDevices combines configured device names with
 * the devices currently plugged in. The expected result lists the configured names first, in
 * configuration order, each flagged by whether a plugged-in device has the same name. Plugged-in
 * devices missing from the configuration follow at the end. A name found in both lists appears
 * only once. A null list on either side counts as empty.
 */
using System.Collections.Generic;
using CYTEREN.Domain.Models.Audio;
using CYTEREN.Localization;
using NUnit.Framework;


namespace CYTEREN.Domain.UnitTests{
    [TestFixture]
    public class AudioDeviceTests {

        [Test]
        public void MergeAudioDeviceListsTest()
        {
            // The second constructor argument is passed straight through; the merge is asserted
            // only on Name, IsPluggedIn and FriendlyName.
            var pluggedInDevices = new List<AudioDevice>
            {
                new AudioDevice("Wave mapper communication", "-1"),
                new AudioDevice("Wave mapper", "-1"),
                new AudioDevice("Epos", "45"),
                new AudioDevice("Gigaset", "46")
            };

            // Jabra and Poly are configured but absent, Epos and both wave mapper names are on
            // both sides, and Gigaset is plugged in only.
            var configDevices = new List<string> { "Jabra", "Poly", "Epos", "Wave mapper communication", "Wave mapper" };

            var result = AudioDevice.MergeConfiguredAndAvailableDevices(configDevices, pluggedInDevices);

            // 6 = 5 configured names + 1 plugged-in-only device (Gigaset); Epos and the two wave
            // mapper entries are not counted twice.
            Assert.AreEqual(6, result.Count);

            Assert.AreEqual("Jabra", result[0].Name);
            Assert.AreEqual(false, result[0].IsPluggedIn);

            Assert.AreEqual("Poly", result[1].Name);
            Assert.AreEqual(false, result[1].IsPluggedIn);

            Assert.AreEqual("Epos", result[2].Name);
            Assert.AreEqual(true, result[2].IsPluggedIn);

            Assert.AreEqual("Wave mapper communication", result[3].Name);
            Assert.AreEqual(true, result[3].IsPluggedIn);
            // The two wave mapper names get localized friendly names instead of their raw names,
            // so these asserts follow the current resource text.
            Assert.AreEqual(LocalizationResource.SoundDeviceWindowsDefaultCommunicationDevice, result[3].FriendlyName);

            Assert.AreEqual("Wave mapper", result[4].Name);
            Assert.AreEqual(true, result[4].IsPluggedIn);
            Assert.AreEqual(LocalizationResource.SoundDeviceWindowsDefault, result[4].FriendlyName);

            // Gigaset comes last because plugged-in devices that are not configured are appended
            // after every configured entry.
            Assert.AreEqual("Gigaset", result[5].Name);
            Assert.AreEqual(true, result[5].IsPluggedIn);
        }

        [Test]
        public void MergeAudioDeviceListsNoPluggedInDevicesTest()
        {
            var configDevices = new List<string> { "Epos", "Wave mapper communication", "Wave mapper" };

            // A null plugged-in list must not throw; all three configured names are kept, as the
            // merge above shows for devices that are not plugged in.
            var result = AudioDevice.MergeConfiguredAndAvailableDevices(configDevices, null);

            Assert.AreEqual(3, result.Count);
        }

        [Test]
        public void MergeAudioDeviceListsNoConfiguredDevicesTest()
        {
            var pluggedInDevices = new List<AudioDevice>
            {
                new AudioDevice("Wave mapper communication", "-1"),
                new AudioDevice("Wave mapper", "-1"),
                new AudioDevice("Epos", "45"),
                new AudioDevice("Gigaset", "46")
            };

            var result = AudioDevice.MergeConfiguredAndAvailableDevices(null, pluggedInDevices);

            Assert.AreEqual(4, result.Count);
        }

        [Test]
        public void MergeAudioDeviceListsNoDevicesTest()
        {
            // With both inputs null the result is an empty list, not null, since Count is read
            // directly.
            var result = AudioDevice.MergeConfiguredAndAvailableDevices(null, null);

            Assert.AreEqual(0, result.Count);
        }
    }
}
