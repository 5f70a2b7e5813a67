using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

/// <summary>
/// The filter of the recorded calls, taken over from the voicemail list filter of the same view.
/// </summary>
public class MonitorListFilter : ListFilter
{
    public MonitorListFilter(VoicemailListFilter voicemailListFilter) : base(voicemailListFilter)
    {
    }

    public UciMonitorListEntryProperties SortBy => UciMonitorListEntryProperties.MonitorTimeStart;
}
