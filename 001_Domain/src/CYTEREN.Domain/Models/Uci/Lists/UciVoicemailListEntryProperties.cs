namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The property a voicemail list is ordered by.
/// </summary>
public enum UciVoicemailListEntryProperties
{
    VoicemailId
}
