/*
 * Connects the application's call state to a Poly/Plantronics headset through the Plantronics COM
 * SDK, and turns headset button and dial-pad presses back into events. Ringing, connected and
 * inactive commands, device changes, start-up and teardown are wrapped as Func<Task> items and
 * handed to the AsyncQueue base, which passes each to HandleQueuedObjectAsync to be awaited. Those
 * items update the _ringing/_connected flags and call IDs. The device listener callback reads the
 * same flags directly to decide whether a press means accept, end, reject, DTMF or part of a
 * number to dial. Static registry helpers decide whether queueing starts at all.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Interop.Plantronics;
using Microsoft.Win32;
using NLog;
using SolvaRia.Utils.Utils;

namespace SolvaRia.Headsets.Headsets;

public partial class PolyHeadsetWrapper : AsyncQueue<Func<Task>> {
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    #region PlantronicsFields
    private COMSessionManager _sessionManager;

    private COMSession _session;
    private ICOMSessionManagerEvents_Event _sessionManagerEvents;
    private ICOMCallEvents_Event _sessionCallEvents;
    private COMDevice _device;
    private ICOMDeviceListenerEvents_Event _deviceListenerEvents;
    /// <summary>
    /// Every call-state command below goes through this with ?., so while it is null the flags and
    /// IDs still change but nothing reaches the headset.
    /// </summary>
    private COMCallCommand _callCommand;
    #endregion

    /// <summary>
    /// Raised from the listener callback when Talk is pressed while ringing; the ended and rejected
    /// events below follow the same pattern for Talk while connected and Reject while ringing.
    /// </summary>
    internal event EventHandler IncomingCallAccepted;
    internal event EventHandler IncomingCallRejected;
    internal event EventHandler CallEnded;
    internal delegate void PolyHeadsetDialPhoneNumberHandler(string phoneNumber);

    /// <summary>
    /// Raised on Talk when idle, with the digits collected from the base dial pad.
    /// </summary>
    internal event PolyHeadsetDialPhoneNumberHandler DialPhoneNumber;
    /// <summary>
    /// Raised once per dial-pad key while connected, carrying a single DTMF character or an empty
    /// string for an unmapped key.
    /// </summary>
    internal event PolyHeadsetDialPhoneNumberHandler DialDtmf;

    /// <summary>
    /// The ringing and connected flags and their IDs describe the headset's current call; an ID is
    /// set to -1 once its call is stopped or terminated.
    /// </summary>
    private bool _ringing;
    private int _ringingCallId;
    private bool _connected;
    private int _connectedCallId;

    /// <summary>
    /// True only while a device object is held, which depends on AttachDevice/DetachDevice.
    /// </summary>
    internal bool IsHeadsetConnected => _device is not null;

    private int _nextCallId = 1;

    /// <summary>
    /// Dial-pad digits collected while no call is active; the timestamp starts at DateTime.MinValue
    /// to mean no key yet.
    /// </summary>
    private string _collectedDialString = string.Empty;
    private DateTime _lastKeyInputTimeStamp = DateTime.MinValue;

    internal PolyHeadsetWrapper(string applicationName) {
        _sessionManager = null;

        // Without the interop assembly next to the application, or without the hub, the
        // constructor returns before BeginQueueing, so nothing is queued and IsHeadsetConnected
        // stays false.
        if(!File.Exists(Path.Combine(AssemblyUtils.ApplicationPath(), @"Interop.Plantronics.dll"))) {
            Logger.Info("Plantronics SDK is not installed. Poly / Plantronics headsets not supported.");
            return;
        }

        if(!IsPlantronicsHubInstalled()) {
            Logger.Info("Plantronics Hub is not installed. Poly / Plantronics headsets not supported.");
            return;
        }

        // Queueing is started only after both checks pass, and initialization is the first item
        // queued.
        BeginQueueing();

        Enqueue(() => InitializeAsync(applicationName));
    }

    public override void Dispose() {
        // Teardown is enqueued as a work item before the base class is disposed.
        Enqueue(UnInitializeAsync);
        base.Dispose();
    }

    /// <summary>
    /// The SDK callback does no device work itself; it queues a re-attach so the change is handled
    /// in order with the other queued commands.
    /// </summary>
    private void OnSessionManagerDeviceStateChanged(COMStateDeviceEventArgs deviceEventArgs) {
        Logger.Trace("");
        Enqueue(HandleOnDeviceStateChangedAsync);
    }

    private Task HandleOnDeviceStateChangedAsync() {
        Logger.Trace("");

        try {
            // Detaching first and then attaching picks up whatever device is current; an exception
            // is logged so the queued item still completes.
            DetachDevice();
            AttachDevice();
        } catch(Exception e) {
            Logger.Error(e);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps key codes 0–11 to DTMF: 0–9 give their digit, 10 gives "#", 11 gives "*", and anything
    /// else gives an empty string, which adds nothing when appended.
    /// </summary>
    private static string ToDtmf(short pressedKey) {
        if((pressedKey < 0) || (pressedKey > 11)) {
            return string.Empty;
        }

        var result = pressedKey switch {
            10 => "#",
            11 => "*",
            _ => pressedKey.ToString()
        };

        return result;
    }

    /// <summary>
    /// Handles only dial-pad, Talk and Reject presses; every other event and button type falls
    /// through its empty case, and any exception is logged rather than thrown back to the SDK.
    /// </summary>
    private void DeviceListenerEventHandler(COMDeviceListenerEventArgs args) {
        try {
            switch(args.DeviceEventType) {
                case COMDeviceEventType.DeviceEventType_Unknown:
                    break;
                case COMDeviceEventType.DeviceEventType_BaseButtonPressed:
                    switch(args.BaseButton) {
                        case DeviceBaseButton.BaseButton_Unknown:
                            break;
                        case DeviceBaseButton.BaseButton_PstnTalk:
                            break;
                        case DeviceBaseButton.BaseButton_VoipTalk:
                            break;
                        case DeviceBaseButton.BaseButton_Subscribe:
                            break;
                        case DeviceBaseButton.BaseButton_PstnTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_VoipTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_SubscribeHeld:
                            break;
                        case DeviceBaseButton.BaseButton_PstnTalkAndSubscribeHeld:
                            break;
                        case DeviceBaseButton.BaseButton_PstnTalkAndVoipTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_MakeCall:
                            break;
                        case DeviceBaseButton.BaseButton_MobileTalk:
                            break;
                        case DeviceBaseButton.BaseButton_MobileTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_PstnTalkAndMobileTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_VoipTalkAndMobileTalkHeld:
                            break;
                        case DeviceBaseButton.BaseButton_MakeCallFromCallLog:
                            break;
                        case DeviceBaseButton.BaseButton_DialPad:
                            // A ringing call discards any half-typed number; a connected call
                            // turns each key into DTMF; otherwise the key is added to the number
                            // being collected.
                            if(_ringing) {
                                _collectedDialString = string.Empty;
                                _lastKeyInputTimeStamp = DateTime.MinValue;
                            } else if(_connected) {
                                var key = args.DialedKey;
                                Logger.Info($"Dialed key: {key}");
                                DialDtmf?.Invoke(ToDtmf(key));
                            } else {
                                var stamp = DateTime.Now;

                                // Keys more than one second apart start a new number: "1" at 0.0s
                                // and "2" at 0.5s give "12", but a key at 2.0s clears that and
                                // starts "3".
                                if(!string.IsNullOrEmpty(_collectedDialString)) {
                                    // last input is too old => clear cached dial string
                                    var span = stamp - _lastKeyInputTimeStamp;
                                    if(span.TotalSeconds > 1) {
                                        Logger.Trace($"Clear cached dialstring {_collectedDialString}, last received input is too old ({span.TotalSeconds} seconds)");
                                        _collectedDialString = string.Empty;
                                    }
                                }

                                var key = args.DialedKey;
                                Logger.Trace($"Dialed key: {key}");
                                _collectedDialString += ToDtmf(key);
                                _lastKeyInputTimeStamp = stamp;
                            }

                            break;
                    }
                    break;
                case COMDeviceEventType.DeviceEventType_HeadsetButtonPressed:
                    switch(args.HeadsetButton) {
                        case DeviceHeadsetButton.HeadsetButton_Unknown:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_VolumeUp:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_VolumeDown:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_VolumeUpHeld:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_VolumeDownHeld:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_Mute:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_MuteHeld:
                            break;
                        case DeviceHeadsetButton.HeadsetButton_Talk:
                            Logger.Info($"Poly: Button pressed: {args.HeadsetButton}");
                            // Ringing takes precedence over connected, which takes precedence over
                            // dialing the collected number.
                            if(_ringing) {
                                IncomingCallAccepted?.Invoke(this, EventArgs.Empty);
                            } else if(_connected) {
                                CallEnded?.Invoke(this, EventArgs.Empty);
                            } else if(!string.IsNullOrEmpty(_collectedDialString)) {
                                var span = DateTime.Now - _lastKeyInputTimeStamp;
                                // A number whose last key is more than 30 seconds old is dropped
                                // without dialing; this break skips the reset below, so the buffer
                                // is cleared here instead.
                                if(span.TotalSeconds > 30) {
                                    Logger.Trace($"Clear cached dialstring {_collectedDialString}, last received input is too old ({span.TotalSeconds} seconds)");
                                    _collectedDialString = string.Empty;
                                    break; // reject call, received input is too old
                                }

                                DialPhoneNumber?.Invoke(_collectedDialString);
                            }

                            // After any Talk press the collected digits are discarded, whether or
                            // not they were dialed.
                            _collectedDialString = string.Empty;
                            break;
                        case DeviceHeadsetButton.HeadsetButton_Reject:
                            Logger.Info($"Poly: Button pressed: {args.HeadsetButton}");
                            // Reject is ignored unless a call is ringing.
                            if(_ringing) {
                                IncomingCallRejected?.Invoke(this, EventArgs.Empty);
                            }
                            break; // Reject Incomming call
                    }
                    break;
                case COMDeviceEventType.DeviceEventType_BaseStateChanged:
                    break;
                case COMDeviceEventType.DeviceEventType_ATDButtonPressed:
                    break;
                case COMDeviceEventType.DeviceEventType_ATDStateChanged:
                    break;

            }
        } catch(Exception e) {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// The number and name are captured in the lambda and applied later, when the queue reaches
    /// this item.
    /// </summary>
    internal void SetHeadsetRinging(string number, string name) {
        Enqueue(() => SetHeadsetRingingAsync(number, name));
    }

    private async Task SetHeadsetRingingAsync(string number, string name) {
        try {
            // A second ring request while ringing is ignored; otherwise any connected call is
            // ended before a fresh ID is taken for the new ring.
            if(_ringing) {
                return;
            }
            await SetHeadsetInactiveAsync();

            _ringingCallId = GetNextCallId();
            // The flag is set before the SDK call, so if IncomingCall throws, the wrapper still
            // treats the call as ringing.
            _ringing = true;

            Logger.Info("Poly: IncomingCall");

            var call = new COMCall {
                Id = _ringingCallId
            };

            var contact = new PolyContact {
                Phone = number,
                FriendlyName = name
            };

            _callCommand?.IncomingCall(call, contact, CallRingTone.RingTone_Unknown, CallAudioRoute.AudioRoute_ToHeadset);
        } catch(Exception e) {
            Logger.Error(e);
        }
    }


    /// <summary>
    /// No-op unless ringing; the flag and ID are reset after the catch, so they are cleared even
    /// when TerminateCall throws.
    /// </summary>
    private void StopRinging() {
        if(!_ringing) {
            return;
        }

        try {
            Logger.Info($"Poly: Stop ringing for call ID {_ringingCallId}");

            var call = new COMCall {
                Id = _ringingCallId
            };

            _callCommand?.TerminateCall(call);
        } catch(Exception e) {
            Logger.Error(e);
        }

        _ringing = false;
        _ringingCallId = -1;
    }

    internal void SetHeadsetConnected(string number, string name) {
        Enqueue(() => SetHeadsetConnectedAsync(number, name));
    }

    private Task SetHeadsetConnectedAsync(string number, string name) {
        try {
            // A ringing call becomes the connected call and keeps its ID, so the headset is told
            // it was answered rather than shown a new call.
            if(_ringing) {
                //Handle Call
                _ringing = false;
                _connectedCallId = _ringingCallId;
                _ringingCallId = -1;
                _connected = true;

                Logger.Info("Poly: AnsweredCall");

                var call = new COMCall {
                    Id = _connectedCallId
                };

                _callCommand?.AnsweredCall(call);

                return Task.CompletedTask;
            }

            // With no ringing call, connecting when already connected only logs; otherwise it is
            // reported as an outgoing call with a new ID.
            if(_connected) {
                Logger.Info("Poly: Headset is already in connected state");
            } else {
                _connected = true;
                _connectedCallId = GetNextCallId();

                Logger.Info("Poly: Connected");

                var call = new COMCall {
                    Id = _connectedCallId
                };

                var contact = new PolyContact {
                    Phone = number,
                    FriendlyName = name
                };

                _callCommand?.OutgoingCall(call, contact, CallAudioRoute.AudioRoute_ToHeadset);
            }
        } catch(Exception e) {
            Logger.Error(e);
        }

        return Task.CompletedTask;
    }

    internal void SetHeadsetInactive() {
        Enqueue(SetHeadsetInactiveAsync);
    }

    /// <summary>
    /// Stops any ringing first, then ends the connected call if there is one; the flags are cleared
    /// even if TerminateCall throws.
    /// </summary>
    private Task SetHeadsetInactiveAsync() {
        StopRinging();

        if(!_connected) {
            return Task.CompletedTask;
        }

        try {
            Logger.Info("Poly: TerminateCall");
            var call = new COMCall {
                Id = _connectedCallId
            };
            _callCommand?.TerminateCall(call);
        } catch(Exception e) {
            Logger.Error(e);
        }

        _ringing = false;
        _connected = false;
        _connectedCallId = -1;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Yields zero or one entry; if reading the device's names throws, the list comes back empty.
    /// </summary>
    internal IEnumerable<ConnectedHeadset> GetConnectedHeadsets() {
        var result = new List<ConnectedHeadset>();

        try {
            if(_device is not null) {
                result.Add(new ConnectedHeadset {
                    ManufacturerName = _device.ManufacturerName,
                    ProductName = _device.ProductName
                });
            }
        } catch(Exception e) {
            Logger.Error(e);
        }

        return result;
    }

    /// <summary>
    /// IDs run 1 to 1000 and then wrap: at 1000 it returns 1000 and stores 1001, and the next call
    /// sees 1001 &gt; 1000, resets to 1 and returns 1.
    /// </summary>
    private int GetNextCallId() {
        if(_nextCallId > 1000) {
            _nextCallId = 1;
        }

        return _nextCallId++;
    }

    /// <summary>
    /// Contact passed to the SDK; every string defaults to empty rather than null, and Id is left
    /// at 0.
    /// </summary>
    private class PolyContact : COMContact, ICOMContact {
        public int Id { get; set; }
        public string Email { get; set; } = string.Empty;
        public string FriendlyName { get; set; } = string.Empty;
        public string HomePhone { get; set; } = string.Empty;
        public string MobilePhone { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string SipUri { get; set; } = string.Empty;
        public string WorkPhone { get; set; } = string.Empty;
    }

    /// <summary>
    /// Each queued item is awaited here; an exception it lets escape propagates to the base queue.
    /// </summary>
    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject) {
        await queuedObject();
    }

    /// <summary>
    /// Counts the hub as installed if either the registry version value or the COM server's
    /// registered command line is found.
    /// </summary>
    public static bool IsPlantronicsHubInstalled() {
        var version = GetPlantronicsHubVersion();
        if(!string.IsNullOrEmpty(version)) {
            Logger.Trace("Found Plantronics Hub " + version);
            return true;
        }

        var commandline = GetPlantronicsHubCommandLine();
        if(!string.IsNullOrEmpty(commandline)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks up the CLSID registered for the COMSessionManager ProgID under HKEY_CLASSES_ROOT, then
    /// reads the default value of its LocalServer32 key, trying the WOW6432Node view first; any
    /// missing key, empty value or exception yields an empty string.
    /// </summary>
    private static string GetPlantronicsHubCommandLine() {
        try {
            var hklm = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);

            var key = hklm.OpenSubKey("Plantronics.COMSessionManager\\CLSID");

            if(key == null) {
                return string.Empty;
            }

            var clsid = key.GetValue(string.Empty) as string;

            if(string.IsNullOrEmpty(clsid)) {
                return string.Empty;
            }

            RegistryKey key32 = null;
            try {
                key32 = hklm.OpenSubKey($"WOW6432Node\\CLSID\\{clsid}\\LocalServer32");
            } catch(Exception) {
            }

            if(key32 == null) {
                key32 = hklm.OpenSubKey($"CLSID\\{clsid}\\LocalServer32");
            }

            if(key32 == null) {
                return string.Empty;
            }

            var value = key32.GetValue(string.Empty) as string;
            if(string.IsNullOrEmpty(value)) {
                return string.Empty;
            }

            return value;
        } catch(Exception) {
        }

        return string.Empty;
    }

    /// <summary>
    /// Checks the 32-bit redirected path and then the native path under HKEY_LOCAL_MACHINE,
    /// returning the first non-empty PLTHub_MHUUninstaller value, or an empty string.
    /// </summary>
    private static string GetPlantronicsHubVersion() {
        var keys = new List<string> {
            @"SOFTWARE\WOW6432Node\Plantronics",
            @"SOFTWARE\Plantronics"
        };

        foreach(var path in keys) {
            try {
                var k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(path);
                if(k == null) {
                    continue;
                }

                var value = k.GetValue("PLTHub_MHUUninstaller") as string;
                if(!string.IsNullOrEmpty(value)) {
                    return value;
                }
            } catch(Exception) {
            }
        }

        return string.Empty;
    }

    private const uint TokenQuery = 0x0008;
    /// <summary>
    /// Native call used to get a token handle from a process handle, requested with the TokenQuery
    /// access right.
    /// </summary>
    [DllImport(@"advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

    /// <summary>
    /// Compares the current process's administrator status with that of the first running process
    /// whose name contains "PLTHub". Returns false when there is none, true when the two differ,
    /// and true when an unexpected error occurs.
    /// </summary>
    private static bool SpokesHubAlreadyRunningWithDifferentPrivileges() {
        try {
            var pltHubIsAdmin = false;
            var foundPltHubProcess = false;

            var processList = Process.GetProcesses();
            var ownIsAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            foreach(var process in processList) {
                if(process.ProcessName.Contains("PLTHub")) {
                    Logger.Trace("Found running PLTHub process");
                    foundPltHubProcess = true;
                    try {
                        // If the process or its token cannot be accessed, or the role check fails,
                        // PLTHub is assumed to run as administrator.
                        OpenProcessToken(process.Handle, TokenQuery, out var token);

                        var pltHubIdentity = new WindowsIdentity(token);
                        var principal = new WindowsPrincipal(pltHubIdentity);

                        try {
                            pltHubIsAdmin = principal.IsInRole("S-1-5-32-544");
                        } catch(Exception) {
                            Logger.Warn("Cannot check admin role for PLTHub -> assume admin");
                            pltHubIsAdmin = true;
                        }
                    } catch(Win32Exception) {
                        Logger.Warn("Cannot open process PLTHub -> assume admin");
                        pltHubIsAdmin = true;
                    }

                    Logger.Info($"Plantronics PLTHub is already running. Own process has admin privileges: {ownIsAdmin}. PLTHub has admin privileges: {pltHubIsAdmin}");

                    break;
                }
            }

            if(!foundPltHubProcess) {
                return false;
            }

            return pltHubIsAdmin != ownIsAdmin;
        } catch(Exception e) {
            Logger.Trace(e);
        }

        return true;
    }

}
