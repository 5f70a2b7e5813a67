/*
 * Maps input reports to hangup and accept events by comparing the hex text of each report's first
 * three bytes; unknown codes are ignored.
 */
using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;
using System.Linq;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Devices
{
	internal class HandsetDevice : HidDevice
	{
		protected HandsetDevice(string devicePath)
			: base(devicePath)
		{
		}

		protected override void HandleInputReport(byte[] inputReport)
		{
			string inputReportText = ConvertInputReport(inputReport);
			switch (inputReportText)
			{
				case "020000":
					SendHangupReceived();
					break;
				case "020300":
					SendAcceptReceived();
					break;
			}
		}

		protected override string ConvertInputReport(byte[] inputReport)
		{
			// Trimming lets reports longer than three bytes still match the six-character codes.
			inputReport = inputReport.Take(3).ToArray();

			return base.ConvertInputReport(inputReport);
		}
	}
}
