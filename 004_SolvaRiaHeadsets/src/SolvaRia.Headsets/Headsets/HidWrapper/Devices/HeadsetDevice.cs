/*
 * Maps input reports to hangup and accept events using the base hex encoding of the whole report,
 * so a code matches only a report exactly three bytes long; others are ignored.
 */
using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Devices
{
    internal class HeadsetDevice : HidDevice
    {
        protected HeadsetDevice(string devicePath)
            : base(devicePath)
        {
        }

        protected override void HandleInputReport(byte[] inputReport)
        {
            var inputReportText = ConvertInputReport(inputReport);
            switch (inputReportText)
            {
                case "020000": SendHangupReceived(); break;
                case "020300": SendAcceptReceived(); break;
            }
        }
    }
}
