// Stand-in for SolvaRia.TspClient, the client side of the maker's TAPI service provider (TSP) that
// lets Windows TAPI applications see and drive the client's calls. No TAPI host is attached: the
// registration, the connection state and the calls the client reports are kept here, work handed to
// Enqueue runs one item after the other, and the TAPI requests (On...) only come when something raises them.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using SolvaRia.TspClient.Model;

namespace SolvaRia.TspClient;

public abstract class TspClientApi
{
    private readonly object _queueLock = new();
    private readonly ConcurrentDictionary<string, ClientCall> _calls = new();
    private Task _queueTail = Task.CompletedTask;

    protected TspClientApi(string providerGuid, string applicationName)
    {
    }

    public bool IsRegistered { get; private set; }
    public bool IsUciLoggedIn { get; private set; }
    public bool IsSipLoggedIn { get; private set; }
    public int LogLevel { get; private set; }

    protected abstract void OnPlaceCall(string phoneNumber, string requestedClientCallId);
    protected abstract void OnAcceptCall(string clientCallId);
    protected abstract void OnHoldCall(string clientCallId);
    protected abstract void OnResumeCall(string clientCallId);
    protected abstract void OnTransferCall(string clientCallId, string clientCallIdOnHold);
    protected abstract void OnForwardCall(string clientCallId, string phoneNumber);
    protected abstract void OnAttendedTransferCall(string clientCallId, string phoneNumber);
    protected abstract void OnPlayDtmf(string clientCallId, string digits);
    protected abstract void OnHangupCall(string clientCallId);

    public Task RegisterAsync()
    {
        IsRegistered = true;
        return Task.CompletedTask;
    }

    public void UnRegister()
    {
        IsRegistered = false;
        _calls.Clear();
    }

    public void SetConnectionState(bool isUciLoggedIn, bool isSipLoggedIn)
    {
        IsUciLoggedIn = isUciLoggedIn;
        IsSipLoggedIn = isSipLoggedIn;
    }

    public void SetCallState(ClientCall clientCall)
    {
        _calls[clientCall.ClientCallId] = clientCall;
    }

    public void RemoveCall(string clientCallId)
    {
        _calls.TryRemove(clientCallId, out _);
    }

    public void SetLogLevel(int logLevel)
    {
        LogLevel = logLevel;
    }

    /// <summary>Runs the work after all work enqueued before it.</summary>
    protected void Enqueue(Func<Task> work)
    {
        lock (_queueLock)
        {
            _queueTail = _queueTail.ContinueWith(_ => work()).Unwrap();
        }
    }
}
