using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public class VoicemailListFilter : ListFilter
{
    public VoicemailListFilter(VoicemailFolder folder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending = false)
        : base(timeFilter, groupFilter, isAscending)
    {
        Folder = folder == VoicemailFolder.RecordedCalls ? UciVoiceFolder.RecordedCalls : UciVoiceFolder.Voicemail;
    }

    public UciVoiceFolder Folder { get; }

    public UciVoicemailListEntryProperties SortBy => UciVoicemailListEntryProperties.VoicemailId;
}
