/*
 * Accesses the address book over REST. Callers can search entries with full details or as paged,
 * sorted summaries within a tag, read tags, and load, create or update and delete entries. They
 * can also build a new entry model that may be pre-filled from a name, number or tag.
 */
using IO.Swagger.Client;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Contact.Models;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestContactsService
{
    Task<List<ResolvedContact>> SearchAddressBookEntriesWithDetailsAsync(string searchTerm, int page, int pageSize, List<string> tagIds = null);
    Task<List<AddressBookEntrySummary>> SearchAddressBookEntrySummariesAsync(string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending);
    Task<List<AddressBookTag>> GetAddressBookTagsAsync();
    Task<AddressBookEntryDetails> GetAddressBookEntryDetailsAsync(string contactId, bool isExistingContact);
    Task<bool> CreateOrUpdateAddressBookEntryDetailsAsync(AddressBookEntryDetails addressBookEntryDetails, bool createNewContact);
    /// <summary>
    /// Every argument is optional; searchForExistingContact defaults to false, so no lookup flag is
    /// set unless the caller asks for it.
    /// </summary>
    Task<AddressBookEntryDetails> CreateAddressBookEntryConstructAsync(string? name = null, string? phoneNumber = null, string? tagId = null,
                                                                                bool searchForExistingContact = false);
    /// <summary>
    /// Deletes several contacts in one call and gives back an ApiException or null rather than a
    /// bool, so callers check the returned value for the outcome.
    /// </summary>
    Task<ApiException?> DeleteContactsAsync(List<string> contactIds);
    /// <summary>
    /// Yields a string for a SortByProperty value; the summary search above also takes its sort key
    /// as a plain string.
    /// </summary>
    Task<string> GetAddressBookSortByPropertyAsync(SortByProperty sortByProperty);
}
