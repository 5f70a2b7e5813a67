using CYTEREN.Domain.Models.Various.Proxies;

namespace CYTEREN.Domain.Services.Contact.Models;

public class SortBy
{
    public bool IsAscending { get; set; }
    public SortByProperty Property { get; set; }
}
