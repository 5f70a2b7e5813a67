/*
 * Maps address book tags to folders and folders back to tags.
 */
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>A folder of the address book (a tag of the PBX's contacts).</summary>
public class OneHubContactFolder
{
    /// <summary>All folders at once (no tag).</summary>
    public static OneHubContactFolder All { get; } = new() { Id = string.Empty, Name = LocalizationResource.CommonAll, FolderType = OneHubContactFolderType.System };

    public OneHubContactFolderType FolderType { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// The private check runs first and matches a prefix, so "folder/private/x" is Private; the
    /// others need the exact name, and any other name gives Linked.
    /// </summary>
    internal static OneHubContactFolder FromTag(AddressBookTag tag) => new()
    {
        Id = tag.Id,
        Name = tag.Alias,
        FolderType = tag.Name switch
        {
            _ when tag.Name.StartsWith("folder/private") => OneHubContactFolderType.Private,
            "folder/all" => OneHubContactFolderType.Global,
            "folder/users" => OneHubContactFolderType.System,
            "folder/recent" => OneHubContactFolderType.Recent,
            "folder/dialup" => OneHubContactFolderType.Dialup,
            _ => OneHubContactFolderType.Linked
        }
    };

    /// <summary>
    /// The Id is used as both Id and Name, so the original tag name, such as "folder/all", is not
    /// restored.
    /// </summary>
    internal AddressBookTag ToTag() => new() { Id = Id, Name = Id, Alias = Name };
}
