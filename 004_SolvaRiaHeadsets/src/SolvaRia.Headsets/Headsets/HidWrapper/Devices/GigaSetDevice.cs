/*
 * Adds two report codes in front of the handset mapping: one raises the reject event, one is
 * ignored, and every other report goes to the base class.
 */
using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Devices
{
	internal class GigaSetDevice : HandsetDevice
	{
		public GigaSetDevice(string devicePath)
			: base(devicePath)
		{
		}

		protected override void HandleInputReport(byte[] inputReport)
		{
			string inputReportText = ConvertInputReport(inputReport);
			switch (inputReportText)
			{
				case "028000":
					SendRejectReceived();
					break;
				case "028900":
					break;
				default:
					base.HandleInputReport(inputReport);
					break;
			}
		}
	}
}
