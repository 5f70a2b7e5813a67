namespace CYTEREN.Domain.Services.Chat.Models;

/// <summary>
/// The state of a file transfer. The first nine follow Smack's FileTransfer.Status in its order (converted by ordinal),
/// the others are the product's own.
/// </summary>
public enum FileTransferStatus
{
    Initial,
    NegotiatingTransfer,
    Refused,
    NegotiatingStream,
    Negotiated,
    Transfering,
    Complete,
    Error,
    Cancelled,
    /// <summary>
    /// The nine members above are matched to Smack's status by position. New members go only from
    /// here on.
    /// </summary>
    FileNotFound,
    FolderNotFound,
    NoDestinationWithResource,
    NotConnected,
    StreamNotFound,
    Preflight,
    SlotsRequested
}
