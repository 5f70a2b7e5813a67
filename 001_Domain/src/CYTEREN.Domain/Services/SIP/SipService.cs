/*
 * Manages the SIP softphone. A static part initializes and tears down the PjSIP stack, and each
 * instance owns one SipUserAgent that it drives for registration, calls, audio devices, tests and
 * logging. The instance subscribes to the event service: softphone configuration events create the
 * account, and manual logouts deregister it. One static lock, RegistrationLock, serializes the
 * calls into the agent and the stack across all instances. The async methods run that work on the
 * thread pool and return a status code. Audio devices are chosen from configured name orders,
 * which are reapplied when the device change detector fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using CYTEREN.Domain.Models.Audio;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Phone;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Events.Interfaces;
using Splat;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.SIP;

public partial class SipService : ISipService, IDisposable, IEventReceiver
{
    #region static
    /// <summary>
    /// Static logger with a fixed name, used by the static members and by the device-priority
    /// logging.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger("SipServiceStatic");
    // ReSharper disable once InconsistentNaming
    private static readonly SipLogger SipLogger = new();

    /// <summary>
    /// Shared by all instances and by the static stack setup, so agent calls don't overlap with
    /// initialization, teardown or each other.
    /// </summary>
    private static readonly object RegistrationLock = new();

    /// <summary>
    /// Passes the static PjLogLevel (4 unless SetLogLevelAsync changed it) and the constant
    /// LogSipMessages. A result of 0 counts as success; any other result is only logged, never
    /// thrown.
    /// </summary>
    public static void InitializeSipStack(bool isHeadlessClient = false)
    {
        lock (RegistrationLock)
        {
            Logger.Debug("");
            var result = SipUserAgentBase.InitializePjSip(SipUserAgentName, PjLogLevel, LogSipMessages, isHeadlessClient, SipLogger);
            if (result == 0)
            {
                Logger.Info("PjSIP initialized");
            }
            else
            {
                Logger.Error($"PjSIP not initialized: {result}");
            }
        }
    }

    public static string SipUserAgentName => "CYTEREN UCC (win) v8.0.0.446";

    /// <summary>
    /// The method returns nothing, so a non-zero result is visible only in the log.
    /// </summary>
    public static void UnInitializeSipStack()
    {
        lock (RegistrationLock)
        {
            Logger.Debug("");
            var result = SipUserAgentBase.UnInitializePjSip();
            if (result == 0)
            {
                Logger.Info("PjSIP uninitialized");
            }
            else
            {
                Logger.Error($"PjSIP uninitalization failed: {result}");
            }
        }
    }
    #endregion static

    /// <summary>
    /// The event categories and types this receiver subscribes to; OnEventReceived handles exactly
    /// these two types.
    /// </summary>
    public List<EventTypeFilter> EventTypeFilters { get; } = new()
    {
        EventTypeFilter.ConnectionEvents,
        EventTypeFilter.InternalEvents,
    };

    public List<EventType> EventTypes { get; } = new()
    {
        EventType.UciConnectionStateEvent,
        EventType.UciSoftPhoneConfigurationEvent,
    };

    private readonly Logger _logger;
    private readonly SipUserAgent _sipUserAgent;
    private readonly bool _isHeadlessClient;
    private const bool LogSipMessages = true;

    private List<string> _configuredPlaybackDeviceOrder = [];
    private List<string> _configuredCaptureDeviceOrder = [];

    private DeviceChangedDetector _deviceChangedDetector;
    

    /// <summary>
    /// Falls back to the Splat locator when no event service is passed. If neither yields one, the
    /// instance is not registered and the agent gets null, so its callbacks post no events.
    /// </summary>
    public SipService(IEventService eventService = null, bool isHeadlessClient = false, string agentName = null)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);

        var eventServiceToUse = eventService ?? Locator.Current.GetService<IEventService>();
        eventServiceToUse?.Register(this);

        _isHeadlessClient = isHeadlessClient;
        _sipUserAgent = new SipUserAgent(eventServiceToUse);

        // Headless clients get no device-change detector, so their audio devices are never
        // reapplied automatically.
        if (isHeadlessClient) return;
        
        _deviceChangedDetector =
            DeviceChangedDetector.RegisterCallback(ReLoadAudioDevicesAndApplyPriorities);
    }

    /// <summary>
    /// Handles events synchronously and returns a completed task. The casts rely on each event's
    /// EventType matching its class; other types are ignored.
    /// </summary>
    public Task OnEventReceived(EventBase eventBase)
    {
        switch (eventBase.EventType)
        {
            case EventType.UciConnectionStateEvent:
                HandleUciConnectionStateEvent((UciConnectionStateEvent)eventBase);
                break;
            case EventType.UciSoftPhoneConfigurationEvent:
                CreateAccountFromConfigEvent((UciSoftPhoneConfigurationEvent)eventBase);
                break;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// userChanged is only logged. In both cases the account is deregistered, and only when the
    /// agent already has a transport and an account.
    /// </summary>
    public void CleanUpData(bool userChanged)
    {
        _logger.Debug($"{userChanged}");
        lock (RegistrationLock)
        {
            if (!_sipUserAgent.HasTransportAndAccount())
                return;

            _sipUserAgent.SetAccountRegistration(false);
        }
    }

    /// <summary>
    /// Exceptions are logged and swallowed, so a bad configuration does not reach the event
    /// dispatcher. The log line carries user, host and port but leaves out the password.
    /// </summary>
    private void CreateAccountFromConfigEvent(UciSoftPhoneConfigurationEvent uciSoftPhoneConfigurationEvent)
    {
        lock (RegistrationLock)
        {
            try
            {
                var softPhoneConfig = uciSoftPhoneConfigurationEvent.Configuration;
                _logger.Info($"Create account {softPhoneConfig.SipUserId}@{softPhoneConfig.NetworkHost}:" +
                              $"{softPhoneConfig.SipPort}");
                _sipUserAgent.CreateAccount(softPhoneConfig.NetworkHost, softPhoneConfig.SipRealm,
                    softPhoneConfig.SipPort,
                    softPhoneConfig.SipUserId, softPhoneConfig.SipPassword);
                return;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return;
            }
        }
    }

    private void HandleUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
    {
        try
        {
            var connectionState = uciConnectionStateEvent.ConnectionState;
            switch (connectionState)
            {
                case UciConnectionState.ConnectionStateLoggedOut:
                case UciConnectionState.ConnectionStateFailed:
                case UciConnectionState.ConnectionStateFailedAuthentication:
                    // Only a manual logout deregisters; automatic logouts and connection failures
                    // leave the SIP registration as it is.
                    if (!uciConnectionStateEvent.IsManualLogout)
                        break;

                    lock (RegistrationLock)
                    {
                        // Returning inside the lock releases it; nothing else in this method would
                        // run anyway.
                        if (!_sipUserAgent.HasTransportAndAccount())
                            return;

                        _sipUserAgent.SetAccountRegistration(false);
                    }

                    break;
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
        }
    }


    /// <summary>
    /// Runs on the thread pool so that waiting for the lock and the native call does not block the
    /// caller. Returns the agent's status, or the exception's HResult if anything inside throws.
    /// </summary>
    public async Task<int> AnswerCall(int callId)
    {
        var statusCode = -1;
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    _logger.Info($"{callId}");
                    statusCode = _sipUserAgent.AnswerCall(callId);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    /// <summary>
    /// Same thread-pool, lock and status pattern as AnswerCall, sending the DTMF string on the
    /// given call.
    /// </summary>
    public async Task<int> DialDtmf(int callId, string dtmfString)
    {
        var statusCode = -1;
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    _logger.Info($"{callId}, {dtmfString}");
                    statusCode = _sipUserAgent.DialDtmf(callId, dtmfString);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    /// <summary>
    /// Same pattern as AnswerCall; callReason is passed to the agent unchanged.
    /// </summary>
    public async Task<int> HangupCall(int callId, int callReason)
    {
        var statusCode = -1;
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    _logger.Info($"{callId}, {callReason}");
                    statusCode = _sipUserAgent.HangupCall(callId, callReason);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    /// <summary>
    /// Headless clients get 0 without touching the stack; otherwise this follows the AnswerCall
    /// pattern.
    /// </summary>
    public async Task<int> SetMute(int callId, bool muted)
    {
        var statusCode = -1;
        if (_isHeadlessClient) return 0;
        
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    _logger.Info($"{callId}, {muted}");
                    statusCode = _sipUserAgent.SetMute(callId, muted);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }


    /// <summary>
    /// Device-change callback. It runs fire-and-forget on the thread pool with reload set, so the
    /// device list is re-read before the priorities are reapplied. Errors are only logged because
    /// nothing awaits the task.
    /// </summary>
    private void ReLoadAudioDevicesAndApplyPriorities()
    {
        Task.Run(() =>
        {
            try
            {
                ApplyAudioDevicePriorities(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        });
    }

    /// <summary>
    /// Builds the AudioDevice list from the agent's current devices under the lock, keeping only
    /// devices with a microphone.
    /// </summary>
    public List<AudioDevice> GetCaptureDevices()
    {
        lock (RegistrationLock)
        {
            return FilterCaptureDevices(_sipUserAgent.GetAudioDevices()).Select(
                sipAudioDevice => new AudioDevice(sipAudioDevice)
            ).ToList();
        }
    }

    /// <summary>
    /// ToList materializes the filter, so callers such as GetHighestPriorityPjSuaDeviceId can
    /// enumerate it several times without re-running the query.
    /// </summary>
    private IEnumerable<SipAudioDevice> FilterCaptureDevices(SipAudioDeviceVector sipAudioDeviceVector)
    {
        return sipAudioDeviceVector
            .Where(device => device.HasMicrophone)
            .Select(device => device).ToList();
    }

    /// <summary>
    /// Counterpart of GetCaptureDevices that keeps devices with a speaker.
    /// </summary>
    public List<AudioDevice> GetPlaybackDevices()
    {
        lock (RegistrationLock)
        {
            return FilterPlaybackDevices(_sipUserAgent.GetAudioDevices()).Select(
                sipAudioDevice => new AudioDevice(sipAudioDevice)
            ).ToList();
        }
    }

    private IEnumerable<SipAudioDevice> FilterPlaybackDevices(SipAudioDeviceVector sipAudioDeviceVector)
    {
        return sipAudioDeviceVector
            .Where(device => device.HasSpeaker)
            .Select(device => device).ToList();
    }

    /// <summary>
    /// Stores the new name orders under the lock, turning null into an empty list, then applies
    /// them at once. An empty capture order selects no microphone (-1) and an empty playback order
    /// selects the default device (-2). Returns the status from SetAudioDevices.
    /// </summary>
    public int SetAudioDevicePriorities(List<string> captureDevices, List<string> playbackDevices)
    {
        lock (RegistrationLock)
        {
            _configuredCaptureDeviceOrder = captureDevices ?? [];
            _configuredPlaybackDeviceOrder = playbackDevices ?? [];
        }

        return ApplyAudioDevicePriorities();
    }

    private int ApplyAudioDevicePriorities(bool reload = false)
    {
        int capDevId;
        int playDevId;
        lock (RegistrationLock)
        {
            // reload is true only when called from the device-change callback.
            var sipAudioDevices = _sipUserAgent.GetAudioDevices(reload);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Available devices:");
                foreach (var dev in sipAudioDevices)
                {
                    Logger.Debug($"  dev_id: {dev.PjSuaDeviceId}, {dev.Name}");
                }

                Logger.Debug("Configured capture device order:");
                foreach (var dev in _configuredCaptureDeviceOrder)
                {
                    Logger.Debug($"  {dev}");
                }

                Logger.Debug("Configured playback device order:");
                foreach (var dev in _configuredPlaybackDeviceOrder)
                {
                    Logger.Debug($"  {dev}");
                }
            }

            // -1 means "no device": must always be allowed to override wrongly
            // prioritized device, because no device is better than the wrong one
            capDevId = GetHighestPriorityPjSuaDeviceId(_configuredCaptureDeviceOrder,
                FilterCaptureDevices(sipAudioDevices), -1);
            // -2 means "default device": must not be allowed to override wrongly
            // prioritized device, because not necessarily better than the wrong one
            // -> will only be used if no device has been configured
            playDevId = GetHighestPriorityPjSuaDeviceId(_configuredPlaybackDeviceOrder,
                FilterPlaybackDevices(sipAudioDevices), -2);
        }

        // Called after the first lock is released; SetAudioDevices takes the lock again itself.
        return SetAudioDevices(capDevId, playDevId);
    }

    /// <summary>
    /// Walks the configured names in priority order and picks the first one that exactly matches,
    /// case-sensitive, the Name of an available device. Example: order [Headset, Speakers] with
    /// devices [Speakers, Mic] gives the PjSua ID of Speakers. No match, or a matching empty name,
    /// returns defaultDeviceId.
    /// </summary>
    private static int GetHighestPriorityPjSuaDeviceId(List<string> prioritizedDeviceNames,
        IEnumerable<SipAudioDevice> audioDevices, int defaultDeviceId)
    {
        var preferredDeviceName =
            prioritizedDeviceNames.Find(captureDeviceName =>
                audioDevices.Any(device => device.Name.Equals(captureDeviceName)));

        if (string.IsNullOrEmpty(preferredDeviceName))
        {
            Logger.Warn($"-> No audio device match -> use default device ID {defaultDeviceId}");
            return defaultDeviceId;
        }

        Logger.Debug("-> Highest prio device: " + preferredDeviceName);
        // If several devices share the name, the first one in the list wins.
        return audioDevices.FirstOrDefault(device => device.Name.Equals(preferredDeviceName))
                   ?.PjSuaDeviceId ?? defaultDeviceId;
    }

    /// <summary>
    /// Headless clients get 0 and no devices are changed. Exceptions are logged and turned into
    /// their HResult.
    /// </summary>
    private int SetAudioDevices(int captureDeviceId, int playbackDeviceId)
    {
        var statusCode = -1;
        if (_isHeadlessClient) return 0;
        lock (RegistrationLock)
        {
            try
            {
                _logger.Info($"Capture: {captureDeviceId}, playback: {playbackDeviceId}");
                statusCode = _sipUserAgent.SetAudioDevices(captureDeviceId, playbackDeviceId);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        }
        return statusCode;
    }

    /// <summary>
    /// A headless client, an exception or a null result from the agent all yield an empty
    /// SipAudioTestResult, so callers never get null.
    /// </summary>
    public async Task<SipAudioTestResult> RunAudioDeviceTest(int captureDeviceId, int playbackDeviceId)
    {
        SipAudioTestResult testResult = null;
        if (_isHeadlessClient)
        {
            return new SipAudioTestResult();
        }
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    _logger.Info($"Capture: {captureDeviceId}, playback: {playbackDeviceId}");
                    testResult = _sipUserAgent.RunAudioDeviceTest(captureDeviceId, playbackDeviceId);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        });

        return testResult ?? new SipAudioTestResult();
    }

    /// <summary>
    /// Logs before taking the lock, unlike the other call methods. Otherwise it uses the same
    /// status pattern, with 0 for headless clients.
    /// </summary>
    public async Task<int> Play2NdCallNotification(int callId)
    {
        var statusCode = -1;
        if (_isHeadlessClient) return 0;
        await Task.Run(() =>
        {
            try
            {
                _logger.Info($"{callId}");
                lock (RegistrationLock)
                {
                    statusCode = _sipUserAgent.Play2ndCallNotification(callId);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    /// <summary>
    /// Static, so the level and the recording flag are shared by every instance and used by
    /// InitializeSipStack.
    /// </summary>
    private static int PjLogLevel = 4;
    private static bool RecordLocalAudio = false;

    /// <summary>
    /// Updates the static flag, then reapplies logging with the current level and the constant
    /// LogSipMessages, so this setter keeps the log level intact.
    /// </summary>
    public async Task<int> SetRecordLocalAudioAsync(bool recordLocalAudio)
    {
        var statusCode = -1;
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    RecordLocalAudio = recordLocalAudio;
                    _logger.Info(                        $"Level: {PjLogLevel}, log SIP messages: {LogSipMessages}, record local audio: {RecordLocalAudio}");
                    statusCode = _sipUserAgent.ConfigureLogging(PjLogLevel, LogSipMessages, RecordLocalAudio);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    /// <summary>
    /// Stores the level for later calls and for the next stack initialization, then reconfigures
    /// with the stored recording flag.
    /// </summary>
    public async Task<int> SetLogLevelAsync(int pjLogLevel)
    {
        var statusCode = -1;
        await Task.Run(() =>
        {
            try
            {
                lock (RegistrationLock)
                {
                    PjLogLevel = pjLogLevel;
                    _logger.Info($"Level: {pjLogLevel}, log SIP messages: {LogSipMessages}, record local audio: {RecordLocalAudio}");
                    statusCode = _sipUserAgent.ConfigureLogging(pjLogLevel, LogSipMessages, RecordLocalAudio);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                statusCode = exception.HResult;
            }
        });

        return statusCode;
    }

    private bool _disposed = false;

    /// <summary>
    /// The _disposed flag turns repeat calls into no-ops; with disposing false only the flag is
    /// set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            _sipUserAgent?.Dispose();
            _deviceChangedDetector?.Dispose();
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
