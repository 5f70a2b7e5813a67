namespace CYTEREN.Domain.Models.Calls;

/// <summary>
/// How a call reached its participant; after Undefined in the order of the UCI forward types.
/// </summary>
public enum UciForwardType
{
    Undefined,
    None,
    CallForwardUnconditional,
    CallTransfer,
    CallForwardOnBusy,
    CallForwardOnTimeout,
    CallForwardInteractive,
    CallBlindTransfer,
    CallBlindTransferReturn,
    CallPickedUp
}
