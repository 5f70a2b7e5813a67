// Stand-in for Interop.Plantronics, the COM interop of the Poly/Plantronics Hub SDK (the Hub program
// talks to the headsets). Neither the Hub nor a device is attached: the types the client names are
// here, a registered session has no device and no call command, and no event is raised.
using System;

namespace Interop.Plantronics;

public enum COMDeviceEventType
{
    DeviceEventType_Unknown,
    DeviceEventType_BaseButtonPressed,
    DeviceEventType_HeadsetButtonPressed,
    DeviceEventType_BaseStateChanged,
    DeviceEventType_ATDButtonPressed,
    DeviceEventType_ATDStateChanged,
}

public enum DeviceBaseButton
{
    BaseButton_Unknown,
    BaseButton_PstnTalk,
    BaseButton_VoipTalk,
    BaseButton_Subscribe,
    BaseButton_PstnTalkHeld,
    BaseButton_VoipTalkHeld,
    BaseButton_SubscribeHeld,
    BaseButton_PstnTalkAndSubscribeHeld,
    BaseButton_PstnTalkAndVoipTalkHeld,
    BaseButton_MakeCall,
    BaseButton_MobileTalk,
    BaseButton_MobileTalkHeld,
    BaseButton_PstnTalkAndMobileTalkHeld,
    BaseButton_VoipTalkAndMobileTalkHeld,
    BaseButton_MakeCallFromCallLog,
    BaseButton_DialPad,
}

public enum DeviceHeadsetButton
{
    HeadsetButton_Unknown,
    HeadsetButton_VolumeUp,
    HeadsetButton_VolumeDown,
    HeadsetButton_VolumeUpHeld,
    HeadsetButton_VolumeDownHeld,
    HeadsetButton_Mute,
    HeadsetButton_MuteHeld,
    HeadsetButton_Talk,
    HeadsetButton_Reject,
}

public enum CallRingTone
{
    RingTone_Unknown,
}

public enum CallAudioRoute
{
    AudioRoute_ToHeadset,
}

public class COMCall
{
    public int Id { get; set; }
}

public interface ICOMContact
{
    int Id { get; set; }
    string Email { get; set; }
    string FriendlyName { get; set; }
    string HomePhone { get; set; }
    string MobilePhone { get; set; }
    string Name { get; set; }
    string Phone { get; set; }
    string SipUri { get; set; }
    string WorkPhone { get; set; }
}

public interface COMContact : ICOMContact
{
}

public interface COMCallCommand
{
    void IncomingCall(COMCall call, ICOMContact contact, CallRingTone ringTone, CallAudioRoute audioRoute);
    void OutgoingCall(COMCall call, ICOMContact contact, CallAudioRoute audioRoute);
    void AnsweredCall(COMCall call);
    void TerminateCall(COMCall call);
}

public interface COMDevice
{
    string ManufacturerName { get; }
    string ProductName { get; }
    ICOMDeviceListenerEvents_Event DeviceListener { get; }
}

public class COMSessionManager : ICOMSessionManagerEvents_Event
{
    /// <summary>
    /// Handlers are dropped here, so this event never fires, whereas the Hub SDK raises it when a
    /// headset's state changes.
    /// </summary>
    public event Action<COMStateDeviceEventArgs> DeviceStateChanged { add { } remove { } }

    /// <summary>
    /// Nothing is registered with a Hub: each call returns a new session whose ActiveDevice and
    /// CallCommand are null, whereas the SDK's session gives the attached headset and its call
    /// commands.
    /// </summary>
    public COMSession Register(string pluginName) => new NoDeviceSession();

    public void UnRegister(COMSession session)
    {
    }

    private sealed class NoDeviceSession : COMSession
    {
        public COMDevice ActiveDevice => null;
        public COMCallCommand CallCommand => null;
    }
}

public interface COMSession
{
    COMDevice ActiveDevice { get; }
    COMCallCommand CallCommand { get; }
}

public interface ICOMSessionManagerEvents_Event
{
    event Action<COMStateDeviceEventArgs> DeviceStateChanged;
}

public interface ICOMCallEvents_Event
{
}

public interface ICOMDeviceListenerEvents_Event
{
    event Action<COMDeviceListenerEventArgs> DeviceEvent;
}

public class COMStateDeviceEventArgs
{
}

public class COMDeviceListenerEventArgs
{
    public COMDeviceEventType DeviceEventType { get; set; }
    public DeviceBaseButton BaseButton { get; set; }
    public DeviceHeadsetButton HeadsetButton { get; set; }
    public short DialedKey { get; set; }
}
