/*
 * Contract for a disposable address book that loads contacts by filter and streams them as keyed
 * change sets.
 */
using CYTEREN.Domain.Services.Contact.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Contact;

public interface IAddressBookService : IDisposable
{
    IObservable<IChangeSet<OneHubContact, string>> ConnectContacts();
    void Load(AddressBookFilter? addressBookFilter, bool reload);
}
