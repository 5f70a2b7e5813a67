namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>The public or the private folders, as the contact editor offers them.</summary>
public class OneHubContactFolderGroup
{
    private OneHubContactFolderGroup(OneHubContactFolderGroupType type)
    {
        Type = type;
    }

    public static OneHubContactFolderGroup Private { get; } = new(OneHubContactFolderGroupType.Private);
    public static OneHubContactFolderGroup Public { get; } = new(OneHubContactFolderGroupType.Public);
    public OneHubContactFolderGroupType Type { get; }
}
