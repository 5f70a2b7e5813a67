namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContact
{
    public IEnumerable<OneHubContactBlock> ContactBlocks { get; set; }
    public OneHubContactFolder? ContactFolder { get; set; }
    public string? DefaultEmailAddress { get; set; }
    public string DefaultPhoneNumber { get; set; }
    public string DisplayName { get; set; }
    public bool HasErrors { get; set; }
    public string? Id { get; set; }
    public bool IsEditable { get; set; }
    public IReadOnlyList<string> PhoneNumbers { get; set; }
    public string UserId { get; set; }
}
