/*
 * Contact properties the address book sorts by; LastName is the fallback.
 */
namespace CYTEREN.Domain.Services.Contact.Models;

public enum SortByProperty
{
    LastName,
    FirstName,
    Company
}
