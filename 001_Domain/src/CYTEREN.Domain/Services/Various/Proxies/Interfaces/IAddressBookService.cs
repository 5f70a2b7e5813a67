/*
 * Exposes the address book as DynamicData change-set streams of tags and entry summaries, filled
 * by Load with a filter and a reload flag.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Contact.Models;

namespace CYTEREN.Domain.Services.Various.Proxies.Interfaces;

public interface IAddressBookService : IDisposable
{
	IObservable<IChangeSet<AddressBookTag>> ConnectTags();
	IObservable<IChangeSet<AddressBookEntrySummary>> ConnectSummaries();
	void Load(AddressBookFilter addressBookFilter, bool reload);
}
