/*
 * Fax folders and read states that fax entries carry and moves target.
 */
namespace CYTEREN.Domain.Services.Fax.Models;

public enum OneHubFaxFolder
{
    Archive,
    FaxFolderArchived,
    FaxFolderIncoming,
    FaxFolderOutbox,
    FaxFolderReceived,
    Inbox,
    Read,
    Trash,
    Unread
}
