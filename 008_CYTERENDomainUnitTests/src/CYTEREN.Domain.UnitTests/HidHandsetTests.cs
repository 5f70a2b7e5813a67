using System.Collections.Generic;
using NUnit.Framework;
using SolvaRia.Headsets.Headsets.HidWrapper.Devices;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class HidHandsetTests
    {
        /// <summary>A Gigaset handset without a device: the test hands it the input reports the HID would deliver.</summary>
        private class UnpluggedGigaSetDevice : GigaSetDevice
        {
            /// <summary>
            /// With no device behind it, DeviceConnected stays false while reports are still
            /// processed.
            /// </summary>
            public UnpluggedGigaSetDevice() : base("no device") { }

            /// <summary>
            /// Hands a report straight to the report handler, as the HID would deliver it.
            /// </summary>
            public void Receive(params byte[] inputReport) => HandleInputReport(inputReport);
        }

        /// <summary>
        /// Records the raised events by name, in the order they were raised.
        /// </summary>
        private static List<string> Listen(UnpluggedGigaSetDevice device)
        {
            var raised = new List<string>();
            device.AcceptEventReceived += (sender, args) => raised.Add("accept");
            device.HangupEventReceived += (sender, args) => raised.Add("hangup");
            device.RejectEventReceived += (sender, args) => raised.Add("reject");
            return raised;
        }

        [Test]
        public void HookOffReportAnswersAndHookOnReportHangsUp()
        {
            using var device = new UnpluggedGigaSetDevice();
            var raised = Listen(device);

            // Per the test name, the first report is hook-off and the second hook-on. Exactly one
            // accept and then one hangup are expected, in that order.
            device.Receive(0x02, 0x03, 0x00, 0x7f);
            device.Receive(0x02, 0x00, 0x00);

            Assert.IsFalse(device.DeviceConnected);
            CollectionAssert.AreEqual(new[] { "accept", "hangup" }, raised);
        }

        [Test]
        public void GigasetRejectKeyRejectsInsteadOfHangingUp()
        {
            using var device = new UnpluggedGigaSetDevice();
            var raised = Listen(device);

            // This report must raise only reject, never hangup.
            device.Receive(0x02, 0x80, 0x00);

            CollectionAssert.AreEqual(new[] { "reject" }, raised);
        }
    }
}
