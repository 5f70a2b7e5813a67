namespace CYTEREN.Domain.Services.Voicemail.Models;

/// <summary>
/// The messages a voicemail list shows: all (the inbox, new and heard; voicemail is its older name), the archive,
/// or the recorded calls.
/// </summary>
public enum VoicemailFolder
{
    All,
    Archive,
    RecordedCalls,
    Voicemail = All
}
