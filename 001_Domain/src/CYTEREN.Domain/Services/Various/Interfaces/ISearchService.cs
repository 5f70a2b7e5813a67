/*
 * Disposable search that starts under a search id and optionally includes Outlook. It exposes
 * user, address-book and Outlook results as separate change-set streams, and SearchFinished emits
 * a string.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.AddressBook;
using DynamicData;

namespace CYTEREN.Domain.Services.Various.Interfaces;

public interface ISearchService : IDisposable
{
	IObservable<string> SearchFinished { get; }

	void Search(string searchTerm, string searchId, bool includeOutlook = true);
	IObservable<IChangeSet<UciUser>> ConnectUserResults();
	IObservable<IChangeSet<ResolvedContact>> ConnectAddressBookResults();
	IObservable<IChangeSet<ResolvedContact>> ConnectOutlookResults();
}
