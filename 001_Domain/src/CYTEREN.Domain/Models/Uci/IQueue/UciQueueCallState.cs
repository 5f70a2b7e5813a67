namespace CYTEREN.Domain.Models.Uci.IQueue;

/// <summary>
/// In the order of the UCI queue call states.
/// </summary>
public enum UciQueueCallState
{
    Waiting,
    Connected,
    Exited
}
