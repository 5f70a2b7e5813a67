/*
 * Registers this program with the Plantronics Hub through its COM session manager, follows the
 * session's active device to receive its button events, and undoes both on shutdown.
 * InitializeAsync sets the session fields that AttachDevice reads, AttachDevice and DetachDevice
 * share _device, _callCommand and _deviceListenerEvents, and UnInitializeAsync detaches the device
 * before it unregisters the session. Both async methods finish synchronously and log exceptions
 * instead of throwing them.
 */
using Interop.Plantronics;

namespace SolvaRia.Headsets.Headsets;

// The session half of PolyHeadsetWrapper: registers with the Plantronics Hub and follows its active device.
public partial class PolyHeadsetWrapper {
    private Task InitializeAsync(string applicationName) {
        try {
            // When the privileges differ, registration is skipped, so _session stays null and
            // AttachDevice is never reached.
            if(SpokesHubAlreadyRunningWithDifferentPrivileges()) {
                Logger.Warn("Plantronics Hub runs with other privileges than this program. Poly / Plantronics headsets not supported.");
                return Task.CompletedTask;
            }

            _sessionManager = new COMSessionManager();
            _session = _sessionManager.Register(applicationName);
            // The same manager object is kept as its event interface so that UnInitializeAsync can
            // remove the handler.
            _sessionManagerEvents = _sessionManager;
            _sessionManagerEvents.DeviceStateChanged += OnSessionManagerDeviceStateChanged;

            AttachDevice();
        } catch(Exception e) {
            Logger.Error(e);
        }

        return Task.CompletedTask;
    }

    private void AttachDevice() {
        _device = _session?.ActiveDevice;
        if(_device is null) {
            Logger.Info("Poly: no device attached");
            return;
        }

        Logger.Info($"Poly: device attached: {_device.ManufacturerName} {_device.ProductName}");
        _callCommand = _session.CallCommand;
        _deviceListenerEvents = _device.DeviceListener;
        if(_deviceListenerEvents is not null) {
            _deviceListenerEvents.DeviceEvent += DeviceListenerEventHandler;
        }
    }

    private void DetachDevice() {
        if(_deviceListenerEvents is not null) {
            _deviceListenerEvents.DeviceEvent -= DeviceListenerEventHandler;
        }

        // The fields are cleared even when no listener was subscribed, so calling DetachDevice
        // twice does no harm.
        _deviceListenerEvents = null;
        _callCommand = null;
        _device = null;
    }

    private Task UnInitializeAsync() {
        try {
            DetachDevice();

            if(_sessionManagerEvents is not null) {
                _sessionManagerEvents.DeviceStateChanged -= OnSessionManagerDeviceStateChanged;
            }

            if(_session is not null) {
                _sessionManager?.UnRegister(_session);
            }
        } catch(Exception e) {
            Logger.Error(e);
        }

        // These are cleared outside the try, so an exception while unregistering still leaves the
        // wrapper reset.
        _sessionManagerEvents = null;
        _session = null;
        _sessionManager = null;

        return Task.CompletedTask;
    }
}
