// Stand-in for the call-control module of Jabra.NET.Sdk 1.x (Jabra headset SDK). No device is
// attached, so no device offers call control.
using System;
using System.Threading.Tasks;
using Jabra.NET.Sdk.Core;
using Jabra.NET.Sdk.Core.Types;
using Jabra.NET.Sdk.Modules.CallControl.Signals;

namespace Jabra.NET.Sdk.Modules.CallControl.Signals
{
    /// <summary>Buttons and states a headset reports; Dtmf0 to Dtmf9 follow each other.</summary>
    public enum SignalType
    {
        HookSwitch,
        CallEnd,
        CallStart,
        Mute,
        MuteOff,
        MuteOn,
        Flash,
        RejectCall,
        LastNumberRedial,
        Dial,
        Dtmf0,
        Dtmf1,
        Dtmf2,
        Dtmf3,
        Dtmf4,
        Dtmf5,
        Dtmf6,
        Dtmf7,
        Dtmf8,
        Dtmf9,
        DtmfAsterisk,
        DtmfPound,
    }

    public class Signal
    {
        public SignalType Type { get; set; }
        public bool Value { get; set; }
    }
}

namespace Jabra.NET.Sdk.Modules.CallControl
{
    public interface ICallControl
    {
        IObservable<object> OnDisconnect { get; }
        IObservable<Signal> DeviceSignals { get; }
        void Ring(bool ringing);
        void OffHook(bool offHook);
        Task<bool> TakeCallLock();
        void ReleaseCallLock();
    }

    public class CallControlFactory
    {
        public CallControlFactory(IApi api)
        {
        }

        /// <summary>The stand-in knows no device, so none supports call control.</summary>
        public bool SupportsCallControl(IDevice device) => false;

        public Task<ICallControl> CreateCallControl(IDevice device)
        {
            return Task.FromException<ICallControl>(new NotSupportedException("Device does not support call control"));
        }
    }
}
