namespace CYTEREN.Domain.Services.Queue.Models;

public enum OneHubQueueCallState
{
    /// <summary>Waiting in the queue, no agent's phone has it.</summary>
    CallWaiting,

    /// <summary>Still waiting, offered to agents.</summary>
    CallRinging,

    /// <summary>An agent has it.</summary>
    CallConnected,
    CONNECTED = CallConnected
}
