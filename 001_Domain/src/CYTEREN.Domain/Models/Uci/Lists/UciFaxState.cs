namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The UCI fax states in their order, then the states of the local fax queue.
/// </summary>
public enum UciFaxState
{
    FaxQueued,
    FaxSending,
    FaxSent,
    FaxFailed,
    FaxBusy,
    FaxNoAnswer,
    FaxWaiting,
    FaxProceeding,
    FaxNoFaxDevice,
    FaxNoFile
}
