// Stand-in for SipUserAgentBase of the pjsua2 SIP binding (vendor pjsip wrapper, global namespace).
// An account registers at the registrar of the PBX over a SipLink (a line protocol instead of SIP, no media);
// the PBX's INVITEs come in as calls, an INVITE whose Alert-Info asks for it is answered at once (auto-answer,
// as the PBX asks when it calls the own phone for an outgoing call), and answer and hang-up go back to the PBX.
// Each change is reported through the same virtual callbacks the native binding calls. No audio device is attached.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

public class SipUserAgentBase : IDisposable
{
    private const int Success = 0;
    private const int Failure = -1;
    private const int MaxAccounts = 100;
    private const int MaxCalls = 32;

    // pjsip INVITE session states reported in SipCallInfo.CallInviteState
    private const int InviteStateIncoming = 2;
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

    private const string AutoAnswer = "autoanswer";

    private readonly Dictionary<int, SipCallInfo> _calls = new();
    private int _accountId = -1;
    private bool _isRegistered;
    private SipLink _link;
    private string _user;
    private string _password;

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
        _link?.Dispose();
        try
        {
            _link = new SipLink(host, port, OnLinkRequest);
        }
        catch (SocketException exception)
        {
            _link = null;
            Log(2, $"Registrar {host}:{port} not reachable: {exception.Message}");
        }

        (_user, _password) = (user, password);
        return SetAccountRegistration(true);
    }

    public int SetAccountRegistration(bool register)
    {
        if (!HasTransportAndAccount())
        {
            return Failure;
        }

        var (code, text) = _link?.Request(register ? new[] { "REGISTER", _user, _password } : new[] { "UNREGISTER" }) ?? (503, "Service Unavailable");
        _isRegistered = register && code == 200;
        OnSipRegState(new SipRegistrationState
        {
            AccountId = _accountId,
            IsRegistered = _isRegistered,
            SipStatusCode = code,
            SipStatusText = text,
        });
        return Success;
    }

    /// <summary>A request of the PBX over the link: INVITE or BYE.</summary>
    private void OnLinkRequest(string[] fields)
    {
        switch (fields[0])
        {
            case "INVITE" when fields.Length >= 5:
                var callId = IncomingCall(fields[1], fields[4], fields[2], fields[3]);
                if (callId < 0)
                {
                    _link?.Send("BYE", fields[1], "486");
                }
                else if (fields[3].Contains(AutoAnswer))
                {
                    AnswerCall(callId);
                }

                break;
            case "BYE":
                SipCallInfo call;
                lock (StackLock)
                {
                    call = _calls.Values.FirstOrDefault(c => c.SipCallId == fields[1]);
                    if (call == null || !_calls.Remove(call.CallId))
                    {
                        return;
                    }

                    _callCount--;
                }

                ReportCallState(call, InviteStateDisconnected, 200, "BYE");
                break;
        }
    }

    /// <summary>
    /// An incoming INVITE for this account: reported through OnSipCallState (incoming), OnSipIncomingCall and
    /// OnSipCallState (early, 180 Ringing). Returns the call id, or -1.
    /// </summary>
    private int IncomingCall(string sipCallId, string assertedIdentity, string uciCallId, string alertInfoHeader)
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

        ReportCallState(call, InviteStateIncoming, 0, string.Empty);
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

        _link?.Send("ANSWER", call.SipCallId);
        // This goes straight to confirmed; pjsip first reports connecting (4) until the ACK
        // arrives.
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
            if (!_calls.Remove(callId))
            {
                return Failure;
            }

            _callCount--;
        }

        _link?.Send("BYE", call.SipCallId, reason.ToString());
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
            _link?.Dispose();
            _link = null;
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
