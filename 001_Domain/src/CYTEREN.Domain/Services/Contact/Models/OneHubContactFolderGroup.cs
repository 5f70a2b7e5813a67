namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContactFolderGroup
{
    public static OneHubContactFolderGroup Private { get; set; }
    public static OneHubContactFolderGroup Public { get; set; }
    public OneHubContactFolderGroupType Type { get; set; }
}
