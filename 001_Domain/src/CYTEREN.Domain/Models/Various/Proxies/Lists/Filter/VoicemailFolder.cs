namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public enum VoicemailFolder
{
    Voicemail,
    RecordedCalls
}
