// Stand-in for the core of Jabra.NET.Sdk 1.x (Jabra headset SDK). No device is attached: the SDK
// starts, and its device and log streams stay silent until something raises them.
using System;
using System.Reactive.Linq;
using Jabra.NET.Sdk.Core.Types;

namespace Jabra.NET.Sdk.Core.Types
{
    public enum LogLevel
    {
        Error,
        Warning,
        Information,
        Debug,
    }

    public class LogEvent
    {
        public string Message { get; set; }
        public LogLevel Level { get; set; }
    }

    public enum DeviceType
    {
        Unknown,
    }

    public class DeviceIdentity
    {
        public string Id { get; set; }
    }

    public interface IDevice
    {
        DeviceIdentity Id { get; }
        string Name { get; }
        int ProductId { get; }
        string SerialNumber { get; }
        DeviceType Type { get; }
    }
}

namespace Jabra.NET.Sdk.Core
{
    /// <summary>The partner's identification that the SDK is started with.</summary>
    public class Config
    {
        public Config(string partnerKey, string appId, string appName)
        {
        }
    }

    public interface IApi
    {
        IObservable<LogEvent> LogEvents { get; }
        IObservable<IDevice> DeviceAdded { get; }
        IObservable<IDevice> DeviceRemoved { get; }
        string GetSdkVersion();
    }

    public static class Init
    {
        public static IApi InitSdk(Config config) => new Api();

        private class Api : IApi
        {
            public IObservable<LogEvent> LogEvents { get; } = Observable.Never<LogEvent>();
            public IObservable<IDevice> DeviceAdded { get; } = Observable.Never<IDevice>();
            public IObservable<IDevice> DeviceRemoved { get; } = Observable.Never<IDevice>();
            public string GetSdkVersion() => "stand-in";
        }
    }
}
