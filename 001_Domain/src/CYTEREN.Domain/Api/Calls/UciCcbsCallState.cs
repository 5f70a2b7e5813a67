namespace CYTEREN.Domain.Api.Calls;

/// <summary>
/// Callback on busy state of a call, in the order of the UCI CCBS call states.
/// </summary>
public enum UciCcbsCallState
{
    CCBS_INACTIVE,
    CCBS_AVAILABLE
}
