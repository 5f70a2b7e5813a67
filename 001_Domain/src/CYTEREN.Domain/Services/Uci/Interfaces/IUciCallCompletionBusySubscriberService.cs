/*
 * Requests or withdraws completion of a call to a busy subscriber for a given call id, alongside a
 * connection observable.
 */
namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciCallCompletionBusySubscriberService
{
    IObservable<bool> IsConnected { get; }
    Task CCBSAsync(string uciCallId);
    Task RemoveAvailableCcbsAsync(string uciCallId);
}
