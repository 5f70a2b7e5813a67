/*
 * Kinds of folder that OneHubContactFolder.FromTag derives from a tag name.
 */
namespace CYTEREN.Domain.Services.Contact.Models;

public enum OneHubContactFolderType
{
    Dialup,
    Global,
    Linked,
    Private,
    Recent,
    System
}
