namespace CYTEREN.Domain.Services.Voicemail.Models;

public enum OneHubVoicemailFolder
{
    Active,
    Archive,
    Deleted,
    Inbox,
    Old
}
