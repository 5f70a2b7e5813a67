namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContactBlock
{
    public IEnumerable<OneHubContactAttribute> ContactAttributes { get; set; }
    public string Name { get; set; }
    public string ResourceKey { get; set; }
}
