// Stand-in for the services of the Yealink USB SDK (headset SDK, COM based) and the Yealink Connecter
// integration. No device and no Connecter are attached: the services start and stop, report no
// devices, keep the settings the caller makes, and raise no events.
using System;
using System.Collections.Generic;

namespace YealinkUsbSDK;

public interface IDeviceService
{
    string SdkVersion { get; }
    event EventHandler FirstScanDone;
    event EventHandler<DeviceAddedEventArgs> DeviceAdded;
    event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
    event EventHandler<RawButtonInputEventArgs> RawButtonInput;
    event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
    event EventHandler<SoftPhoneFocusChangeEventArgs> SoftPhoneFocusChangeInput;
    void SetStdHIDEventsFromYealinkDevices(bool enable);
    IEnumerable<IDevice> GetAllAvailableDevices();
    void Uninitialize();
}

public interface IIntegrationService
{
    void ConnectToYealinkConnecter(string clientGuid, string applicationName);
    void DisconnectFromYealinkConnecter();
    void SetSoftphoneReady(bool isReady);
    bool IsSoftphoneInFocus();
}

public class ServiceFactory
{
    public bool SetAppId(string appId) => true;

    public IDeviceService CreateDeviceService() => new DeviceService();

    public IIntegrationService CreateIntegrationService() => new IntegrationService();

    private class DeviceService : IDeviceService
    {
        /// <summary>
        /// A fixed text here, unlike the Yealink SDK, whose SdkVersion reports the version of the
        /// SDK that is loaded.
        /// </summary>
        public string SdkVersion => "stand-in";
        public bool StdHidEventsFromYealinkDevices { get; private set; }
        public event EventHandler FirstScanDone { add { } remove { } }
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded { add { } remove { } }
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved { add { } remove { } }
        public event EventHandler<RawButtonInputEventArgs> RawButtonInput { add { } remove { } }
        public event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput { add { } remove { } }
        public event EventHandler<SoftPhoneFocusChangeEventArgs> SoftPhoneFocusChangeInput { add { } remove { } }
        public void SetStdHIDEventsFromYealinkDevices(bool enable) => StdHidEventsFromYealinkDevices = enable;
        public IEnumerable<IDevice> GetAllAvailableDevices() => Array.Empty<IDevice>();
        public void Uninitialize() { }
    }

    /// <summary>Without a Connecter no other softphone takes the focus.</summary>
    private class IntegrationService : IIntegrationService
    {
        public bool IsConnected { get; private set; }
        public bool IsSoftphoneReady { get; private set; }
        public void ConnectToYealinkConnecter(string clientGuid, string applicationName) => IsConnected = true;
        public void DisconnectFromYealinkConnecter() => IsConnected = false;
        public void SetSoftphoneReady(bool isReady) => IsSoftphoneReady = isReady;
        public bool IsSoftphoneInFocus() => true;
    }
}
