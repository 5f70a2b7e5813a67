using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures
{
	/// <summary>HIDD_ATTRIBUTES (hid.dll).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct HiddAttributes
	{
		public uint Size;
		public ushort VendorId;
		public ushort ProductId;
		public ushort VersionNumber;
	}

	/// <summary>HIDP_CAPS (hid.dll): the leading fields; the reserved and count fields that follow fill the 64 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 64)]
	internal struct HidpCaps
	{
		public ushort Usage;
		public ushort UsagePage;
		public ushort InputReportByteLength;
		public ushort OutputReportByteLength;
		public ushort FeatureReportByteLength;
	}

	/// <summary>What is known of a connected HID device.</summary>
	internal struct DeviceDetails
	{
		public string DevicePath;
		public string Product;
		public string Manufacturer;
		public string SerialNumber;
		public ushort Vid;
		public ushort Pid;
		public ushort VersionNumber;
		public int InputReportByteLength;
		public int OutputReportByteLength;
	}

	/// <summary>A device class of HidWrapper.Devices and the vendor/product ids it drives.</summary>
	internal class SupportedDeviceInfo
	{
		public Type deviceWrapperType;
		public ushort vendorId;
		public HashSet<ushort> productIds;
	}
}
