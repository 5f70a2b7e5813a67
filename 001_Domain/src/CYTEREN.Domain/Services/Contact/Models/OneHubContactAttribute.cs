namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContactAttribute
{
    public OneHubContactDisplayType ContactDisplayType { get; set; }
    public string I18NDisplayName { get; set; }
    public string Value { get; set; }
}
