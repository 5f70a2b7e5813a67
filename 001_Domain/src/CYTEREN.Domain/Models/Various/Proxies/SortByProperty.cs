namespace CYTEREN.Domain.Models.Various.Proxies;

public enum SortByProperty
{
    LastName,
    FirstName,
    Company
}
