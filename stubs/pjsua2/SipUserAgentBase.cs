// Stand-in for SipUserAgentBase of the pjsua2 SIP binding (vendor pjsip wrapper, global namespace).
// No SIP network and no media: an account registers and unregisters as the caller asks, calls are
// answered and hung up as the caller asks, and each change is reported through the same virtual
// callbacks the native binding calls. No audio device is attached. Calls only come in when
// something raises them (RaiseIncomingCall).
using System;
using System.Collections.Generic;

public class SipUserAgentBase : IDisposable
{
    private const int Success = 0;
    private const int Failure = -1;
    private const int MaxAccounts = 100;
    private const int MaxCalls = 32;

    // pjsip INVITE session states reported in SipCallInfo.CallInviteState
    private const int InviteStateEarly = 3;
    private const int InviteStateConfirmed = 5;
    private const int InviteStateDisconnected = 6;

    private static readonly object StackLock = new();
    private static SipLoggerBase _logger;
    private static bool _initialized;
    private static int _accountCount;
    private static int _callCount;
    private static int _nextAccountId;
    private static int _nextCallId;

    private readonly Dictionary<int, SipCallInfo> _calls = new();
    private int _accountId = -1;
    private bool _isRegistered;

    public static int InitializePjSip(string userAgent, int logLevel, bool logSipMessages, bool isHeadless, SipLoggerBase logger)
    {
        lock (StackLock)
        {
            _logger = logger;
            _initialized = true;
        }

        Log(3, $"SIP stand-in initialized: {userAgent}, headless: {isHeadless}");
        return Success;
    }

    public static int UnInitializePjSip()
    {
        lock (StackLock)
        {
            if (!_initialized)
            {
                return Failure;
            }

            _initialized = false;
        }

        Log(3, "SIP stand-in uninitialized");
        return Success;
    }

    public static int GetMaxAccounts() => MaxAccounts;

    public static int GetMaxCalls() => MaxCalls;

    public int GetAccountId() => _accountId;

    public bool HasTransportAndAccount() => _accountId >= 0;

    public int CreateAccount(string host, string realm, int port, string user, string password)
    {
        lock (StackLock)
        {
            if (!_initialized || (_accountId < 0 && _accountCount >= MaxAccounts))
            {
                return Failure;
            }

            if (_accountId < 0)
            {
                _accountId = _nextAccountId++;
                _accountCount++;
            }
        }

        Log(4, $"Account {_accountId}: {user}@{host}:{port}, realm {realm}");
        return SetAccountRegistration(true);
    }

    public int SetAccountRegistration(bool register)
    {
        if (!HasTransportAndAccount())
        {
            return Failure;
        }

        _isRegistered = register;
        OnSipRegState(new SipRegistrationState
        {
            AccountId = _accountId,
            IsRegistered = register,
            SipStatusCode = 200,
            SipStatusText = "OK",
        });
        return Success;
    }

    /// <summary>
    /// An incoming INVITE for this account, as the network would deliver it: reported through
    /// OnSipIncomingCall and then OnSipCallState (early, 180 Ringing). Returns the call id, or -1.
    /// </summary>
    public int RaiseIncomingCall(string sipCallId, string assertedIdentity = null, string uciCallId = null, string alertInfoHeader = null)
    {
        SipCallInfo call;
        lock (StackLock)
        {
            if (!_isRegistered || _callCount >= MaxCalls)
            {
                return Failure;
            }

            call = new SipCallInfo { AccountId = _accountId, CallId = _nextCallId++, SipCallId = sipCallId, AssertedIdentity = assertedIdentity };
            _calls[call.CallId] = call;
            _callCount++;
        }

        OnSipIncomingCall(new SipIncomingCallInfo
        {
            AccountId = call.AccountId,
            CallId = call.CallId,
            SipCallId = sipCallId,
            AssertedIdentity = assertedIdentity,
            UciCallId = uciCallId,
            AlertInfoHeader = alertInfoHeader,
        });
        ReportCallState(call, InviteStateEarly, 180, "Ringing");
        return call.CallId;
    }

    public int AnswerCall(int callId)
    {
        var call = FindCall(callId);
        if (call == null || call.CallInviteState != InviteStateEarly)
        {
            return Failure;
        }

        ReportCallState(call, InviteStateConfirmed, 200, "OK");
        return Success;
    }

    public int HangupCall(int callId, int reason)
    {
        var call = FindCall(callId);
        if (call == null)
        {
            return Failure;
        }

        lock (StackLock)
        {
            _calls.Remove(callId);
            _callCount--;
        }

        ReportCallState(call, InviteStateDisconnected, reason, string.Empty);
        return Success;
    }

    public int DialDtmf(int callId, string digits)
    {
        return FindCall(callId)?.CallInviteState == InviteStateConfirmed ? Success : Failure;
    }

    public int SetMute(int callId, bool muted) => FindCall(callId) == null ? Failure : Success;

    public int Play2ndCallNotification(int callId) => FindCall(callId) == null ? Failure : Success;

    /// <summary>No audio device is attached to the stand-in.</summary>
    public SipAudioDeviceVector GetAudioDevices(bool reload = false) => new();

    /// <summary>Only "no device" (-1) and "default device" (-2) exist here.</summary>
    public int SetAudioDevices(int captureDeviceId, int playbackDeviceId)
    {
        return captureDeviceId >= 0 || playbackDeviceId >= 0 ? Failure : Success;
    }

    public SipAudioTestResult RunAudioDeviceTest(int captureDeviceId, int playbackDeviceId) => new();

    public int ConfigureLogging(int logLevel, bool logSipMessages, bool recordLocalAudio)
    {
        return _initialized ? Success : Failure;
    }

    public virtual void OnSipRegState(SipRegistrationState regState)
    {
    }

    public virtual void OnSipIncomingCall(SipIncomingCallInfo sipIncomingCallInfo)
    {
    }

    public virtual void OnSipCallState(SipCallInfo sipCallInfo)
    {
    }

    public void Dispose()
    {
        lock (StackLock)
        {
            if (_accountId < 0)
            {
                return;
            }

            _callCount -= _calls.Count;
            _calls.Clear();
            _accountCount--;
            _accountId = -1;
            _isRegistered = false;
        }
    }

    private SipCallInfo FindCall(int callId)
    {
        lock (StackLock)
        {
            return _calls.GetValueOrDefault(callId);
        }
    }

    private void ReportCallState(SipCallInfo call, int inviteState, int statusCode, string statusText)
    {
        call.CallInviteState = inviteState;
        call.SipStatusCode = statusCode;
        call.SipStatusText = statusText;
        OnSipCallState(new SipCallInfo
        {
            AccountId = call.AccountId,
            CallId = call.CallId,
            SipCallId = call.SipCallId,
            CallInviteState = inviteState,
            SipStatusCode = statusCode,
            SipStatusText = statusText,
            AssertedIdentity = call.AssertedIdentity,
        });
    }

    private static void Log(int level, string text)
    {
        var line = text + "\n";
        _logger?.Log(level, line, line.Length);
    }
}
