// Stand-in for the contract side of CoreWCF (service and operation contracts, the operation context and
// the net.tcp binding's settings). No net.tcp transport: the contracts are plain interfaces that callers
// in the same process call directly, and a caller with a callback contract makes itself the current
// operation context's callback channel.
using System;
using System.Threading;

namespace CoreWCF;

public enum SessionMode
{
    Allowed,
    Required,
}

public enum InstanceContextMode
{
    PerSession,
    Single,
}

public enum ConcurrencyMode
{
    Single,
    Multiple,
}

public enum SecurityMode
{
    None,
    Transport,
}

public enum TcpClientCredentialType
{
    None,
    Windows,
}

[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
public sealed class ServiceContractAttribute : Attribute
{
    public string Name { get; set; }
    public string Namespace { get; set; }
    public SessionMode SessionMode { get; set; }
    public Type CallbackContract { get; set; }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class OperationContractAttribute : Attribute
{
    public bool IsOneWay { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceBehaviorAttribute : Attribute
{
    public InstanceContextMode InstanceContextMode { get; set; }
    public ConcurrencyMode ConcurrencyMode { get; set; }
}

/// <summary>The context of the operation being called: who called, and how to call them back.</summary>
public sealed class OperationContext
{
    private static readonly AsyncLocal<OperationContext> CurrentContext = new();
    private readonly object _callbackChannel;

    public OperationContext(object callbackChannel)
    {
        _callbackChannel = callbackChannel;
    }

    /// <summary>Null outside an operation; set by the caller for the operations it calls.</summary>
    public static OperationContext Current
    {
        get => CurrentContext.Value;
        set => CurrentContext.Value = value;
    }

    public T GetCallbackChannel<T>() => _callbackChannel is T channel ? channel : default;
}

public class NetTcpBinding
{
    public NetTcpBinding(SecurityMode securityMode)
    {
    }

    public NetTcpSecurity Security { get; } = new();
}

public class NetTcpSecurity
{
    public TcpTransportSecurity Transport { get; } = new();
}

public class TcpTransportSecurity
{
    public TcpClientCredentialType ClientCredentialType { get; set; }
}
