/*
 * Contract for new incoming fax entries and downloading fax documents.
 */
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.Domain.Services.Fax;

public interface IOneHubFaxService
{
    IObservable<OneHubFaxEntry> FaxEntryCreated { get; }
    Task<string> DownloadFaxAsync(string faxId);
}
