/*
 * Managed layouts of the SetupAPI structures passed by ref to the interop calls. Sequential layout
 * keeps the native field order, and the caller sets each CbSize before a call.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures
{
	/// <summary>SP_DEVINFO_DATA (setupapi.dll).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SpDeviceInfoData
	{
		public uint CbSize;
		public Guid ClassGuid;
		public uint DevInst;
		public IntPtr Reserved;
	}

	/// <summary>SP_DEVICE_INTERFACE_DATA (setupapi.dll).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SpDeviceInterfaceData
	{
		public uint CbSize;
		public Guid InterfaceClassGuid;
		public uint Flags;
		public IntPtr Reserved;
	}

	/// <summary>SP_DEVICE_INTERFACE_DETAIL_DATA (setupapi.dll) with room for a device path of 256 characters.</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct SpDeviceInterfaceDetailData
	{
		public int CbSize;
		/// <summary>
		/// ByValTStr embeds 256 characters inline, so the native call writes the path into the
		/// struct itself.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string DevicePath;
	}
}
