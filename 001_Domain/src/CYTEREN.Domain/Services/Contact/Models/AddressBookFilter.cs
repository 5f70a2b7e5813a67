namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>What the address book lists: the contacts of a folder that match a search term, sorted.</summary>
public class AddressBookFilter
{
    public AddressBookFilter(OneHubContactFolder? contactFolder, string? searchTerm, SortBy? sortBy)
    {
        ContactFolder = contactFolder ?? OneHubContactFolder.All;
        SearchTerm = searchTerm ?? string.Empty;
        SortBy = sortBy ?? new SortBy(SortByProperty.LastName, true);
    }

    public OneHubContactFolder ContactFolder { get; }

    public string SearchTerm { get; }

    public SortBy SortBy { get; }

    public int PageSize { get; init; } = 50;
}
