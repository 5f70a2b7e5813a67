namespace CYTEREN.Domain.Services.Voicemail.Models;

/// <summary>
/// Where a voicemail lies: the inbox (new), old or active (heard), the archive (private), or deleted.
/// </summary>
public enum OneHubVoicemailFolder
{
    Inbox,
    Old,
    Archive,
    Deleted,
    Active = Old,
    Private = Archive
}
