namespace CYTEREN.Domain.Services.Journal.Models;

/// <summary>
/// The calls a call list shows; lost and successful calls are the missed and answered calls of a queue.
/// </summary>
public enum CallFolder
{
    All,
    Incoming,
    Outgoing,
    Missed,
    Answered,
    LostCalls,
    SuccessfulCalls
}
