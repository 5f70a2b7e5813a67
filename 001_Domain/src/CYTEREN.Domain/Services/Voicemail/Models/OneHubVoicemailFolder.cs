namespace CYTEREN.Domain.Services.Voicemail.Models;

/// <summary>
/// Where a voicemail lies: the inbox (new), active (heard), or the archive (private). The voicemail detail screen moves a
/// message "to private" as Old and back "to Voicemail" (the inbox) as Deleted; deleting goes through DeleteEntryAsync.
/// </summary>
public enum OneHubVoicemailFolder
{
    Inbox,
    Active,
    Archive,
    Old = Archive,
    Private = Archive,
    Deleted = Inbox
}
