using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Devices;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;

namespace SolvaRia.Headsets.Headsets.HidWrapper
{
	public static class HidUtils
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// The VID and PID are decimal. The wrapper type must derive from HandsetDevice because of
		/// the cast below. It must also have a public constructor taking one string, since
		/// Activator.CreateInstance(Type, object[]) only finds public constructors.
		/// </summary>
		private static readonly List<SupportedDeviceInfo> SupportedDevices = new List<SupportedDeviceInfo>() { new SupportedDeviceInfo() { deviceWrapperType = typeof(GigaSetDevice), vendorId = 7813, productIds = new HashSet<ushort>() { 4381 } } };
		/// <summary>
		/// Static for the process lifetime. Paths found unsupported once are never opened again in
		/// later scans.
		/// </summary>
		private static readonly HashSet<string> IgnoreList = new HashSet<string>();

		/// <summary>
		/// searches for connected devices and initiates them according to the supported device table
		/// </summary>
		internal static List<HidDevice> SearchSupportedHidDevices()
		{
			Logger.Trace("");

			List<HidDevice> devices = new List<HidDevice>();

			try
			{
				foreach (DeviceDetails connectedDevice in GetConnectedDevices(IgnoreList))
				{
					Type deviceWrapperType = null;
					foreach (SupportedDeviceInfo supportedDevice in SupportedDevices)
					{
						// If several entries match, the last one wins.
						if (connectedDevice.Vid == supportedDevice.vendorId && supportedDevice.productIds.Contains(connectedDevice.Pid))
						{
							deviceWrapperType = supportedDevice.deviceWrapperType;
						}
					}
					if (deviceWrapperType == null)
					{
						// Devices that match but fail to connect are not ignored, so they are
						// retried on the next scan.
						IgnoreList.Add(connectedDevice.DevicePath);
						continue;
					}

					Logger.Info($"Found supported HID device: {connectedDevice.Product}");

					// A type that is not a HandsetDevice throws here. The outer catch then ends
					// the whole scan and returns only the devices found so far.
					HandsetDevice deviceTasks = (HandsetDevice)Activator.CreateInstance(deviceWrapperType, connectedDevice.DevicePath);

					if (deviceTasks?.DeviceConnected == false)
					{
						Logger.Error("Device can not be connected");
						deviceTasks?.Dispose();
						continue;
					}
					if (deviceTasks != null) 
						devices.Add(deviceTasks);
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}

			return devices;
		}

		/// <summary>
		/// allocates the buffer that is used to handle the device details
		/// </summary>
		/// <returns>Pointer to the newly allocated buffer</returns>
		internal static IntPtr AllocateMemory()
		{
			// 126 bytes hold 63 UTF-16 characters including the terminator. The Get* methods below
			// pass the same length.
			return Marshal.AllocHGlobal(126);
		}

		/// <summary>
		/// frees allocated buffer memory
		/// </summary>
		internal static void FreeMemory(IntPtr buffer)
		{
			Marshal.FreeHGlobal(buffer);
		}

		/// <summary>
		///  Retrieves the device product name from the HID and copies it to the buffer of size 126
		/// </summary>
		/// <param name="hidHandle">
		///  Handle of the target hid device.
		/// </param>
		/// <param name="deviceDetailBuffer">
		///  Pointer to the buffer of size 126.
		/// </param>
		/// <returns>
		///  The name of the product.
		/// </returns>
		internal static string GetProductName(SafeFileHandle hidHandle, IntPtr deviceDetailBuffer)
		{
			InteropUtils.HidD_GetProductString(hidHandle, deviceDetailBuffer, 126);
			return Marshal.PtrToStringAuto(deviceDetailBuffer);
		}

		/// <summary>
		///  Retrieves the device serial number from the HID and copies it to the buffer of size 126
		/// </summary>
		/// <param name="hidHandle">
		///  Handle of the target hid device.
		/// </param>
		/// <param name="deviceDetailBuffer">
		///  Pointer to the buffer of size 126.
		/// </param>
		/// <returns>
		///  The serial number of the device.
		/// </returns>
		internal static string GetSerialNumber(SafeFileHandle hidHandle, IntPtr deviceDetailBuffer)
		{
			InteropUtils.HidD_GetSerialNumberString(hidHandle, deviceDetailBuffer, 126);
			return Marshal.PtrToStringAuto(deviceDetailBuffer);
		}

		/// <summary>
		///  Retrieves the device manufacturer from the HID and copies them to the buffer of size 126
		/// </summary>
		/// <param name="hidHandle">
		///  Handle of the target hid device.
		/// </param>
		/// <param name="deviceDetailBuffer">
		///  Pointer to the buffer of size 126.
		/// </param>
		/// <returns>
		/// The name of the manufacturer. 
		/// </returns>
		internal static string GetManufacturer(SafeFileHandle hidHandle, IntPtr deviceDetailBuffer)
		{
			InteropUtils.HidD_GetManufacturerString(hidHandle, deviceDetailBuffer, 126);
			return Marshal.PtrToStringAuto(deviceDetailBuffer);
		}

		/// <summary>
		/// Converts a byte array to an array of the specified size. The size of the returned array is the output report length.
		/// If the messageData array is too large it is cut off down to the size of the output report, if it’s too small it is filled up with 0 down to the size of the output report.
		/// </summary>
		/// <param name="outputReportByteLength"> The size of the output report. </param>
		///<param name="messageData"> The data to send to the HID. </param>
		/// <returns>
		/// The converted byte array
		/// </returns>
		internal static byte[] GetOutputReport(int outputReportByteLength, byte[] messageData)
		{
			// The result is always outputReportByteLength long, e.g. length 8 and { 0x02, 0x01 }
			// give 02 01 00 00 00 00 00 00. Extra message bytes are cut off.
			byte[] outputReport = new byte[outputReportByteLength];
			int messageDataLength = messageData.Length;
			for (uint i = 0; i < outputReportByteLength; i++)
			{
				if (i >= messageDataLength)
				{
					break;
				}
				outputReport[i] = messageData[i];
			}
			return outputReport;
		}

		/// <summary>
		/// Converts input parameters into a new deviceDetails object.
		/// </summary>
		internal static DeviceDetails? ConvertToDeviceDetails(string devicePath, string manufacturer, string productName, string serialNumber, HiddAttributes hiddAttributes, HidpCaps hidpCaps)
		{
			try
			{
				// Attribute values are narrowed to ushort. Report lengths are copied unchanged.
				return new DeviceDetails
				{
					DevicePath = devicePath,
					Manufacturer = manufacturer,
					Product = productName,
					Pid = (ushort)hiddAttributes.ProductId,
					Vid = (ushort)hiddAttributes.VendorId,
					VersionNumber = (ushort)hiddAttributes.VersionNumber,
					InputReportByteLength = hidpCaps.InputReportByteLength,
					OutputReportByteLength = hidpCaps.OutputReportByteLength,
					SerialNumber = serialNumber
				};
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
			// For DeviceDetails? this is null.
			return default;
		}

		/// <summary>
		/// Gets the connected HID devices details.
		/// Calls setupdi.
		/// </summary>
		private static IEnumerable<DeviceDetails> GetConnectedDevices(HashSet<string> devicePathIgnoreList)
		{
			List<DeviceDetails> devices = new List<DeviceDetails>();

			SpDeviceInfoData deviceInfoData = new SpDeviceInfoData();
			SpDeviceInterfaceData deviceInterfaceData = new SpDeviceInterfaceData();
			SpDeviceInterfaceDetailData deviceDetailData = new SpDeviceInterfaceDetailData();

			Guid hidGuid = new Guid();

			int errorCode = 0;
			int memberIndex = 0;

			// Find the GUID for all HID class devices.
			InteropUtils.HidD_GetHidGuid(ref hidGuid);

			// Fill the size value of the structure.
			deviceInfoData.CbSize = (uint)Marshal.SizeOf(deviceInfoData);
			deviceInterfaceData.CbSize = (uint)Marshal.SizeOf(deviceInterfaceData);

			// All devices with current class GUID.
			IntPtr hidDevInfo = InteropUtils.SetupDiGetClassDevs(
				ref hidGuid,
				IntPtr.Zero,
				IntPtr.Zero,
				InteropUtils.DigcfDevicePresent | InteropUtils.DigcfDeviceInterface);

			// cbSize must be the size of the fixed part of the detail struct, not the whole
			// struct. That is 8 on 64-bit because of alignment, and 4 plus one character on
			// 32-bit, e.g. 6 for Unicode.
			if (IntPtr.Size == 8)
			{
				deviceDetailData.CbSize = 8;
			}
			else
			{
				deviceDetailData.CbSize = 4 + Marshal.SystemDefaultCharSize;
			}

			// The loop ends only at ERROR_NO_MORE_ITEMS. memberIndex advances on every pass, so a
			// failing index is skipped rather than retried.
			while ((InteropUtils.SetupDiEnumDeviceInterfaces(hidDevInfo, IntPtr.Zero, ref hidGuid, (uint)memberIndex++, ref deviceInterfaceData)) || (errorCode = Marshal.GetLastWin32Error()) != InteropUtils.ErrorNoMoreItems)
			{
				if (errorCode != 0)
				{
					continue;
				}
				// Read out device paths
				int requiredSize = 0;
				// 256 is passed as the size of the detail struct holding the path.
				InteropUtils.SetupDiGetDeviceInterfaceDetail(
					hidDevInfo,
					ref deviceInterfaceData,
					ref deviceDetailData,
					256,
					ref requiredSize,
					ref deviceInfoData);

				// Ignored paths are skipped before CreateFile, so unsupported devices are not
				// reopened on every scan.
				if (devicePathIgnoreList.Contains(deviceDetailData.DevicePath))
				{
					continue;
				}

				// This probe handle is opened non-overlapped with read and write access, only to
				// query caps and strings.
				SafeFileHandle hidHandle = InteropUtils.CreateFile(
					deviceDetailData.DevicePath,
					InteropUtils.GenericRead | InteropUtils.GenericWrite,
					InteropUtils.FileShareRead | InteropUtils.FileShareWrite,
					IntPtr.Zero,
					InteropUtils.OpenExisting,
					0,
					IntPtr.Zero);

				if (!GetPreparsedData(hidHandle, out IntPtr preParsedData))
				{
					continue;
				}

				HidpCaps hidpCaps = new HidpCaps();
				InteropUtils.HidP_GetCaps(preParsedData, ref hidpCaps);


				// Devices lacking either input or output reports are skipped. They are not added
				// to the ignore list, so they are checked again on each scan.
				if (!IsReadWriteDevice(ref hidpCaps))
				{
					InteropUtils.HidD_FreePreparsedData(ref preParsedData);
					continue;
				}

				HiddAttributes hiddAttributes = new HiddAttributes();
				InteropUtils.HidD_GetAttributes(hidHandle, ref hiddAttributes);

				IntPtr memoryBuffer = AllocateMemory();

				string productName = GetProductName(hidHandle, memoryBuffer);
				string serialNumber = GetSerialNumber(hidHandle, memoryBuffer);
				string manufacturer = GetManufacturer(hidHandle, memoryBuffer);

				FreeMemory(memoryBuffer);

				InteropUtils.HidD_FreePreparsedData(ref preParsedData);

				DeviceDetails? deviceDetails = ConvertToDeviceDetails(deviceDetailData.DevicePath, manufacturer, productName, serialNumber, hiddAttributes, hidpCaps);
				if (deviceDetails == null)
				{
					Logger.Error("Failed to create device details.");
					continue;
				}
				else
				{
					devices.Add((DeviceDetails)deviceDetails);
				}

			}

			// The device info list is released only after every entry has been read into
			// DeviceDetails.
			InteropUtils.SetupDiDestroyDeviceInfoList(hidDevInfo);
			return devices;
		}

		private static bool GetPreparsedData(SafeFileHandle hidHandle, out IntPtr preParsedData)
		{
			preParsedData = 0;
			return InteropUtils.HidD_GetPreparsedData(hidHandle, ref preParsedData);
		}

		private static bool IsReadWriteDevice(ref HidpCaps hidpCaps)
		{
			// A zero length means the device has no report of that kind.
			return hidpCaps.InputReportByteLength != 0 && hidpCaps.OutputReportByteLength != 0;
		}
	}
}
