/*
 * The two kinds of contact folder group: private or public.
 */
namespace CYTEREN.Domain.Services.Contact.Models;

public enum OneHubContactFolderGroupType
{
    Private,
    Public
}
