// Stand-in for the data types of the pjsua2 SIP binding (vendor pjsip wrapper, global namespace).
// Plain values as the binding hands them to SipUserAgentBase's callbacks; no devices, no media.
using System.Collections.Generic;

public class SipRegistrationState
{
    public int AccountId { get; set; }
    public bool IsRegistered { get; set; }
    public int SipStatusCode { get; set; }
    public string SipStatusText { get; set; }
    public int ErrorCode { get; set; }
}

public class SipCallInfo
{
    public int AccountId { get; set; }
    public int CallId { get; set; }
    public string SipCallId { get; set; }
    /// <summary>pjsip INVITE session state: 0 null, 1 calling, 2 incoming, 3 early, 4 connecting, 5 confirmed, 6 disconnected.</summary>
    public int CallInviteState { get; set; }
    public int SipStatusCode { get; set; }
    public string SipStatusText { get; set; }
    public string AssertedIdentity { get; set; }
}

public class SipIncomingCallInfo
{
    public int AccountId { get; set; }
    public int CallId { get; set; }
    public string SipCallId { get; set; }
    public string AssertedIdentity { get; set; }
    public string AlertInfoHeader { get; set; }
    public string UciCallId { get; set; }
}

public class SipAudioDevice
{
    public string Name { get; set; }
    public int PjSuaDeviceId { get; set; }
    public int WmmeDeviceId { get; set; }
    public bool HasMicrophone { get; set; }
    public bool HasSpeaker { get; set; }
}

public class SipAudioDeviceVector : List<SipAudioDevice>
{
}

/// <summary>Result of an audio device test; the stand-in has no media, so it carries nothing.</summary>
public class SipAudioTestResult
{
}

public abstract class SipLoggerBase
{
    /// <summary>One log line of the SIP stack; <paramref name="len"/> counts the trailing line break.</summary>
    public abstract void Log(int level, string data, int len);
}
