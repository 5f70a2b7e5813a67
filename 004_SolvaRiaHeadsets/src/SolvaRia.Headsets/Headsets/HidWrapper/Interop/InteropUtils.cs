/*
 * Win32 declarations for finding connected HID devices through SetupAPI, opening each device path
 * with CreateFile and reading its attributes, strings and capabilities through hid.dll. The calls
 * fit together in a chain: HidD_GetHidGuid gives the interface class for SetupDiGetClassDevs.
 * SetupDiEnumDeviceInterfaces then walks members by increasing index, and
 * SetupDiGetDeviceInterfaceDetail turns each member into a device path.
 * SetupDiDestroyDeviceInfoList releases the set at the end.
 */
using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;
using System;
using System.Runtime.InteropServices;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Interop
{
	/// <summary>
	/// Win32 calls (hid.dll, setupapi.dll, kernel32.dll) that find HID devices and open them. Windows only.
	/// </summary>
	internal static class InteropUtils
	{
		/// <summary>
		/// Access masks for CreateFile's desiredAccess, combined with OR; GenericRead |
		/// GenericWrite asks for both.
		/// </summary>
		internal const uint GenericRead = 0x80000000;
		internal const uint GenericWrite = 0x40000000;
		internal const uint FileShareRead = 0x00000001;
		internal const uint FileShareWrite = 0x00000002;
		internal const uint OpenExisting = 3;
		/// <summary>
		/// Same value as GenericWrite, but it belongs in flagsAndAttributes; passed as
		/// desiredAccess it would mean write access.
		/// </summary>
		internal const uint FileFlagOverlapped = 0x40000000;
		/// <summary>
		/// SetupDiGetClassDevs flags: only present devices, with classGuid read as a device
		/// interface class.
		/// </summary>
		internal const uint DigcfDevicePresent = 0x00000002;
		internal const uint DigcfDeviceInterface = 0x00000010;
		/// <summary>
		/// Error code left by SetupDiEnumDeviceInterfaces when memberIndex passes the last
		/// interface, marking a normal end of enumeration.
		/// </summary>
		internal const int ErrorNoMoreItems = 259;

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("hid.dll")]
		internal static extern void HidD_GetHidGuid(ref Guid hidGuid);

		[DllImport("hid.dll", SetLastError = true)]
		internal static extern bool HidD_GetAttributes(SafeFileHandle hidDeviceObject, ref HiddAttributes attributes);

		/// <summary>
		/// The preparsed data belongs to hid.dll; release it with HidD_FreePreparsedData once
		/// HidP_GetCaps has read it.
		/// </summary>
		[DllImport("hid.dll", SetLastError = true)]
		internal static extern bool HidD_GetPreparsedData(SafeFileHandle hidDeviceObject, ref IntPtr preparsedData);

		[DllImport("hid.dll", EntryPoint = "HidD_FreePreparsedData", SetLastError = true)]
		private static extern bool FreePreparsedData(IntPtr preparsedData);

		/// <summary>Frees the preparsed data (Win32 takes the pointer itself) and clears the caller's pointer.</summary>
		internal static bool HidD_FreePreparsedData(ref IntPtr preparsedData)
		{
			// The pointer is passed by value; clearing the ref afterwards leaves the caller
			// holding IntPtr.Zero instead of a freed address.
			bool freed = FreePreparsedData(preparsedData);
			preparsedData = IntPtr.Zero;
			return freed;
		}

		/// <summary>
		/// The buffer is caller-allocated unmanaged memory; bufferLength counts bytes and the text
		/// comes back as UTF-16.
		/// </summary>
		[DllImport("hid.dll", SetLastError = true)]
		internal static extern bool HidD_GetProductString(SafeFileHandle hidDeviceObject, IntPtr buffer, uint bufferLength);

		[DllImport("hid.dll", SetLastError = true)]
		internal static extern bool HidD_GetSerialNumberString(SafeFileHandle hidDeviceObject, IntPtr buffer, uint bufferLength);

		[DllImport("hid.dll", SetLastError = true)]
		internal static extern bool HidD_GetManufacturerString(SafeFileHandle hidDeviceObject, IntPtr buffer, uint bufferLength);

		/// <summary>
		/// Returns a HID status code, not a bool, so success has to be compared against the status
		/// value.
		/// </summary>
		[DllImport("hid.dll", SetLastError = true)]
		internal static extern int HidP_GetCaps(IntPtr preparsedData, ref HidpCaps capabilities);

		/// <summary>
		/// The returned set must be released with SetupDiDestroyDeviceInfoList; on failure it is
		/// INVALID_HANDLE_VALUE, not zero.
		/// </summary>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, ref SpDeviceInterfaceData deviceInterfaceData);

		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SpDeviceInterfaceData deviceInterfaceData, ref SpDeviceInterfaceDetailData deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, ref int requiredSize, ref SpDeviceInfoData deviceInfoData);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
	}
}
