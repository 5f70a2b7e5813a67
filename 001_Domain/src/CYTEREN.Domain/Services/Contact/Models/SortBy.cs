/*
 * An immutable sort choice: which contact property, and whether ascending, fixed at construction.
 */
namespace CYTEREN.Domain.Services.Contact.Models;

public class SortBy
{
    public SortBy(SortByProperty property, bool isAscending)
    {
        Property = property;
        IsAscending = isAscending;
    }

    public bool IsAscending { get; }
    public SortByProperty Property { get; }
}
