namespace CYTEREN.Domain.Services.Queue.Models;

public enum OneHubQueueCallState
{
    CONNECTED,
    CallConnected,
    CallRinging,
    CallWaiting
}
