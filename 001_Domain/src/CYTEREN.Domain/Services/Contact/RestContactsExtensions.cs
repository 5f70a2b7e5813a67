using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;

namespace CYTEREN.Domain.Services.Contact;

internal static class RestContactsExtensions
{
    /// <summary>A page of the contacts of a folder (all folders when empty) that match the search term, each with its card.</summary>
    internal static async Task<List<OneHubContact>> GetContactsAsync(this IRestContactsService restContactsService, string contactFolderId,
        string searchTerm, int page, int pageSize, string sortBy, bool ascending)
    {
        var summaries = await restContactsService.SearchAddressBookEntrySummariesAsync(contactFolderId, searchTerm, page, pageSize, sortBy, ascending);
        if (summaries == null)
        {
            return null;
        }

        var contacts = new List<OneHubContact>();
        foreach (var summary in summaries)
        {
            var details = await restContactsService.GetAddressBookEntryDetailsAsync(summary.Id, true);
            if (details != null)
            {
                contacts.Add(new OneHubContact(details));
            }
        }

        return contacts;
    }
}
