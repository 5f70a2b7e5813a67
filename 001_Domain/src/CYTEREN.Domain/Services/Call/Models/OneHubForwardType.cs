namespace CYTEREN.Domain.Services.Call.Models;

/// <summary>How a call came to the own user: forwarded, transferred or picked up (the UCI forward types by name).</summary>
public enum OneHubForwardType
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
