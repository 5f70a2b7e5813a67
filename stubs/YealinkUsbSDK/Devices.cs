// Stand-in for the device types of the Yealink USB SDK (headset SDK, COM based). No device is
// attached, so nothing implements them here; they describe what a device would offer.
using System;
using System.Collections.Generic;

namespace YealinkUsbSDK;

public enum DeviceConnectionType
{
    UsbDevice,
}

public enum HidStateDef
{
    Invalid,
    Std,
    Yealink,
}

public enum UsbBusylight
{
    Off,
    OnWhite,
}

/// <summary>Buttons a device reports; Key0 to Key9 follow each other.</summary>
public enum HidInputDef
{
    PhoneHook,
    End,
    Flash,
    Redial,
    Key0,
    Key1,
    Key2,
    Key3,
    Key4,
    Key5,
    Key6,
    Key7,
    Key8,
    Key9,
    PhoneStar,
    PhonePound,
    PhoneClear,
}

public class ContactInfo
{
    public string Name { get; set; }
    public string Number { get; set; }
}

public class PairedDevice
{
    public string Name { get; set; }
    public bool IsConnected { get; set; }
}

public interface IDevice
{
    int DeviceId { get; }
    int ProductId { get; }
    string Name { get; }
    DeviceConnectionType DeviceConnectionType { get; }
    bool IsDongleDevice { get; }
    bool IsBusylightSupported();
    void SetBusylightStatus(UsbBusylight status);
    void SetCurrentTalkContact(ContactInfo contact);
}

public interface ICallControl
{
    bool IsYlHidStdHidSupported();
    HidStateDef GetHidWorkingState();
    void SetHidWorkingState(HidStateDef state);
    bool IsOffHookSupported();
    bool IsRingSupported();
    void SetRing(bool ringing);
    void SetOffHook(bool offHook);
}

public interface IBluetooth
{
    IEnumerable<PairedDevice> GetPairedList();
}

public class DeviceAddedEventArgs : EventArgs
{
    public IDevice Device { get; set; }
}

public class DeviceRemovedEventArgs : EventArgs
{
    public int DeviceId { get; set; }
}

public class RawButtonInputEventArgs : EventArgs
{
    public int DeviceId { get; set; }
    public int UsagePage { get; set; }
    public int Usage { get; set; }
    public int Value { get; set; }
}

public class TranslatedButtonInputEventArgs : EventArgs
{
    public int DeviceId { get; set; }
    public HidInputDef ButtonId { get; set; }
    public bool Value { get; set; }
}

public class SoftPhoneFocusChangeEventArgs : EventArgs
{
    public bool FocusChange { get; set; }
}
