namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The voicemail folders in the order of the UCI voicemail folders; RecordedCalls holds the monitor list entries and Voicemail (the inbox) stands for the inbox and the old messages together.
/// </summary>
public enum UciVoiceFolder
{
    VoicemailInbox,
    VoicemailOld,
    VoicemailPrivate,
    RecordedCalls,
    Voicemail = VoicemailInbox
}
