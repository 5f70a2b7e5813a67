namespace CYTEREN.Domain.Models.Calls;

/// <summary>
/// In the order of the UCI call info states.
/// </summary>
public enum UciCallInfoState
{
    Ringing,
    Connected
}
