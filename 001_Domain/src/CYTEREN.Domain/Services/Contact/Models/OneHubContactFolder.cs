namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContactFolder
{
    public OneHubContactFolderType FolderType { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
}
