/*
 * Contract for starting and stopping the WCF host, observing calendar and Outlook state changes,
 * and resolving contacts by number or by name asynchronously.
 */
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf;

namespace CYTEREN.Domain.WCF.Services.Interfaces;

public interface IWcfService
{
    IObservable<bool> IsOfficeCalenderStateChanged { get; }
    
    IObservable<bool> IsOutlookConnectedChanged { get; }

    void StartWcfService(ServiceHost serviceHost, ConnectionApi connectionApi);

    void StopWcfService();
    
    Task<string> ResolveNumberToNameAsync(string number);
    
    Task<List<UccResolvedContact>> FindContactsByNameAsync(string searchTerm, CancellationToken cancellationToken);
}
