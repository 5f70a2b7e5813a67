/*
 * Opens a HID device path as separate overlapped read and write handles, reads its capabilities
 * and strings, and wraps both handles in FileStreams. After a successful connect, a background
 * loop reads one input report at a time, passes it to the subclass's HandleInputReport through a
 * private delegate event, then starts the next read. Hook and ringer commands are queued as task
 * factories on the AsyncQueue base and awaited by HandleQueuedObjectAsync. Dispose closes streams
 * and handles before disposing the queue.
 */
using Microsoft.Win32.SafeHandles;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop;
using SolvaRia.Headsets.Headsets.HidWrapper.Interop.Structures;
using SolvaRia.Utils.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;

namespace SolvaRia.Headsets.Headsets.HidWrapper.Devices
{
	/// <summary>
	/// Queue items are task factories rather than tasks, so no write starts at Enqueue time; it
	/// starts only when HandleQueuedObjectAsync invokes it.
	/// </summary>
	internal abstract class HidDevice : AsyncQueue<Func<Task>>
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private delegate void DataReceived(byte[] receivedData);

		#region public event

		public event EventHandler AcceptEventReceived;
		public event EventHandler RejectEventReceived;
		public event EventHandler HangupEventReceived;

		#endregion public event

		/// <summary>
		/// Links the read loop to HandleInputReport; subscribed in the constructor and removed in
		/// Disconnect.
		/// </summary>
		private event DataReceived OnDataReceived;

		private SafeFileHandle _handleRead;
		private SafeFileHandle _handleWrite;
		private FileStream _streamReader;
		private FileStream _streamWriter;
		/// <summary>
		/// Filled by CreateDeviceDetails; its report lengths size both streams, each read buffer
		/// and every output report.
		/// </summary>
		private DeviceDetails _deviceDetails;
		private readonly string _devicePath;

		/// <summary>
		/// True only after handles, details and streams were all created in Connect; Disconnect
		/// sets it back to false.
		/// </summary>
		public bool DeviceConnected { get; private set; }

		/// <summary>
		/// If connecting fails, the object is still constructed with DeviceConnected false, so
		/// callers must check that flag before use.
		/// </summary>
		protected HidDevice(string devicePath)
		{
			_devicePath = devicePath;

			BeginQueueing();

			Connect();

			// The delegate binds to the most-derived HandleInputReport override even though this
			// runs in the base constructor.
			OnDataReceived += HandleInputReport;
		}

		protected abstract void HandleInputReport(byte[] inputReport);

		protected void SendAcceptReceived()
		{
			AcceptEventReceived?.Invoke(this, EventArgs.Empty);
		}

		protected void SendHangupReceived()
		{
			HangupEventReceived?.Invoke(this, EventArgs.Empty);
		}

		protected void SendRejectReceived()
		{
			RejectEventReceived?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// enqueues an hook-on command into the output report task queue
		/// </summary>
		public virtual void SetHookOn()
		{
			// The lambda defers the write; when it runs, the two bytes are padded with zeros to
			// the output report length.
			Enqueue(() => WriteOutputReportAsync(new byte[] { 0x02, 0x00 }, "SetHookOn"));
		}

		/// <summary>
		/// enqueues an hook-off command into the output report task queue
		/// </summary>
		public virtual void SetHookOff()
		{
			Enqueue(() => WriteOutputReportAsync(new byte[] { 0x02, 0x01 }, "SetHookOff"));
		}

		/// <summary>
		/// enqueues an ringer command into the output report task queue
		/// </summary>
		public virtual void SetRinger()
		{
			Enqueue(() => WriteOutputReportAsync(new byte[] { 0x02, 0x04 }, "SetRinger"));
		}

		/// <summary>
		/// Writes a byte-array output report to the HID.
		/// </summary>
		private async Task WriteOutputReportAsync(byte[] message, string info)
		{
			// Runs the blocking FileStream.Write on the thread pool, so the awaiting queue does
			// not block a thread on device I/O.
			await Task.Run(() =>
			{
				// Longer messages are logged and dropped rather than truncated, so GetOutputReport
				// only ever pads; with a 3-byte output report, {0x02,0x01} becomes
				// {0x02,0x01,0x00}.
				if (message.Length > _deviceDetails.OutputReportByteLength)
				{
					_logger.Error($"Output report must not exceed {_deviceDetails.OutputReportByteLength} bytes");
					return;
				}

				byte[] outputReport = HidUtils.GetOutputReport(_deviceDetails.OutputReportByteLength, message);

				_logger.Trace(info ?? "");

				try
				{
					// Returns without a log when no writer was created or the stream is closed;
					// write exceptions are logged as warnings and swallowed, so the queue keeps
					// running.
					if (_streamWriter?.CanWrite != true)
					{
						return;
					}
					_streamWriter.Write(outputReport, 0, _deviceDetails.OutputReportByteLength);
				}
				catch (Exception)
				{
					_logger.Warn($"Could not write {_deviceDetails.OutputReportByteLength} bytes.");
				}
			});
		}

		/// <summary>
		/// Convert byte-array into string.
		/// </summary>
		protected virtual string ConvertInputReport(byte[] inputReport)
		{
			// Two lowercase hex digits per byte, so {0x02,0x03,0x00} becomes "020300"; the
			// subclasses compare against these strings, so the format must stay lowercase and
			// zero-padded.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(inputReport.Length * 2);
			foreach (byte b in inputReport)
			{
				sb.AppendFormat("{0:x2}", b);
			}
			return sb.ToString();
		}

		private void Connect()
		{
			// Each step needs the previous one: details need the read handle and streams need the
			// report lengths. A failure returns early with DeviceConnected false and no read loop;
			// handles already opened stay open until Dispose.
			if (!CreateHandler())
			{
				return;
			}

			if (!CreateDeviceDetails())
			{
				return;
			}

			if (!CreateFileStreams())
			{
				return;
			}

			DeviceConnected = true;

			// Not awaited; the constructor returns while the first read is still pending.
			Task.Run(ReadAsync);
		}

		/// <summary>
		/// Gets the device handles from the HID.
		/// </summary>
		private bool CreateHandler()
		{
			try
			{
				// The overlapped flag is needed because the FileStreams are created later with
				// isAsync set to true.
				_handleRead = InteropUtils.CreateFile(_devicePath, InteropUtils.GenericRead, InteropUtils.FileShareRead | InteropUtils.FileShareWrite, IntPtr.Zero, InteropUtils.OpenExisting, InteropUtils.FileFlagOverlapped, IntPtr.Zero);
				_handleWrite = InteropUtils.CreateFile(_devicePath, InteropUtils.GenericWrite, InteropUtils.FileShareRead | InteropUtils.FileShareWrite, IntPtr.Zero, InteropUtils.OpenExisting, InteropUtils.FileFlagOverlapped, IntPtr.Zero);
			}
			catch (Exception exception)
			{
				_logger.Error(exception);
				return false;
			}
			// Either handle being invalid fails the connect.
			return _handleRead.IsInvalid == false && _handleWrite.IsInvalid == false;
		}

		/// <summary>
		/// Gets the device specs from the HID.
		/// </summary>
		private bool CreateDeviceDetails()
		{
			try
			{
				IntPtr preParsedData = 0;
				HidpCaps hidpCaps = new HidpCaps();
				HiddAttributes hiddAttributes = new HiddAttributes();

				if (_handleRead == null)
				{
					return false;
				}

				// Preparsed data feeds only HidP_GetCaps and is freed once the strings have been
				// read.
				InteropUtils.HidD_GetPreparsedData(_handleRead, ref preParsedData);
				InteropUtils.HidP_GetCaps(preParsedData, ref hidpCaps);
				InteropUtils.HidD_GetAttributes(_handleRead, ref hiddAttributes);

				// One 126-byte buffer serves all three strings; each call overwrites it and the
				// text is copied out before the next call, so FreeMemory must come after all
				// three.
				IntPtr memoryBuffer = HidUtils.AllocateMemory();
				string productName = HidUtils.GetProductName(_handleRead, memoryBuffer);
				string serialNumber = HidUtils.GetSerialNumber(_handleRead, memoryBuffer);
				string manufacturer = HidUtils.GetManufacturer(_handleRead, memoryBuffer);

				HidUtils.FreeMemory(memoryBuffer);

				InteropUtils.HidD_FreePreparsedData(ref preParsedData);

				if (_handleRead.IsInvalid)
				{
					return false;
				}

				// Null means the conversion failed and was already logged there.
				DeviceDetails? deviceDetails = HidUtils.ConvertToDeviceDetails(_devicePath, manufacturer, productName, serialNumber, hiddAttributes, hidpCaps);
				if (deviceDetails == null)
				{
					return false;
				}

				_deviceDetails = (DeviceDetails)deviceDetails;
			}
			catch (Exception exception)
			{
				_logger.Error(exception);
				return false;
			}
			return true;
		}

		internal string Name => _deviceDetails.Product ?? string.Empty;

		internal string Manufacturer => _deviceDetails.Manufacturer ?? string.Empty;

		/// <summary>
		/// Creates read and write FileStreams.
		/// </summary>
		/// <returns>True if both streams could be initialized, False if at least one could not be initilized. </returns>
		private bool CreateFileStreams()
		{
			try
			{
				if (_handleRead == null)
				{
					return false;
				}
				if (_handleWrite == null)
				{
					return false;
				}
				// Stream buffer sizes are set to one report length taken from the device
				// capabilities.
				_streamReader = new FileStream(_handleRead, FileAccess.Read, _deviceDetails.InputReportByteLength, true);
				_streamWriter = new FileStream(_handleWrite, FileAccess.Write, _deviceDetails.OutputReportByteLength, true);
				return true;
			}
			catch (Exception exception)
			{
				_logger.Error(exception);
				return false;
			}
		}

		private async Task ReadAsync()
		{
			if (_streamReader == null)
			{
				return;
			}

			// ReceiveDataAsync returns once the first report is handed off; later reads continue
			// through SendReceivedData, and the stream returned is the same object.
			_streamReader = await ReceiveDataAsync(_streamReader, _deviceDetails.InputReportByteLength);
		}

		/// <summary>
		/// Builds read tasks with a field and returns the content of the HID input report in the OnDataReceivedCallback.
		/// </summary>
		/// <param name="fileStream">The device stream.</param>
		private async Task<FileStream> ReceiveDataAsync(FileStream fileStream, int bufferLength)
		{
			try
			{
				byte[] receivedData = new byte[bufferLength];

				// The byte count returned by ReadAsync is not used; the whole buffer of
				// InputReportByteLength bytes is passed on.
				await fileStream.ReadAsync(receivedData, 0, bufferLength);

				// Reached only when the read completes without throwing; an exception is logged
				// and ends the loop, because no further read is scheduled.
				SendReceivedData(fileStream, receivedData);
			}
			catch (Exception exception)
			{
				_logger.Error(exception);
			}
			return fileStream;
		}

		/// <summary>
		/// Calls a delegate to pass received HID input reports to HandleInputReport and starts the next read.
		/// </summary>
		private void SendReceivedData(FileStream fileStream, byte[] receivedData)
		{
			OnDataReceived?.Invoke(receivedData);
			// The handler runs synchronously on the read thread before the next read starts, so a
			// slow handler delays later reports; each read gets a fresh buffer of the same length.
			Task.Run(() => ReceiveDataAsync(fileStream, receivedData.Length));
		}

		/// <summary>
		/// Close file streams and file handles.
		/// </summary>
		private void Disconnect()
		{
			// Disconnect can run after a failed connect, so every field is null-checked before it
			// is closed.
			_streamReader?.Close();
			_streamWriter?.Close();

			if (_handleRead?.IsInvalid == false)
			{
				_handleRead.Close();
			}
			if (_handleWrite?.IsInvalid == false)
			{
				_handleWrite.Close();
			}

			DeviceConnected = false;

			// Reports that complete after this no longer reach HandleInputReport.
			OnDataReceived -= HandleInputReport;
		}

		protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
		{
			// Invoking the factory is what starts the write.
			await queuedObject();
		}

		public override void Dispose()
		{
			// Streams and handles are closed before the queue itself is disposed.
			Disconnect();

			base.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
