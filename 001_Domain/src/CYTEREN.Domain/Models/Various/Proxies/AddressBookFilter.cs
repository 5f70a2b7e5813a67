using CYTEREN.Domain.Models.Uci.AddressBook;

namespace CYTEREN.Domain.Models.Various.Proxies;

public class AddressBookFilter
{
    public AddressBookFilter(AddressBookTag addressBookTag)
    {
        AddressBookTag = addressBookTag;
    }

    public AddressBookTag AddressBookTag { get; }

    public string SearchTerm { get; init; }

    public SortByProperty SortByProperty { get; init; }

    public bool IsAscending { get; init; } = true;

    public int PageSize { get; init; } = 50;
}
