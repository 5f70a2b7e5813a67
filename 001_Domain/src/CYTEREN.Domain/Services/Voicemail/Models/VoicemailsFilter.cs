using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Group.Models;

namespace CYTEREN.Domain.Services.Voicemail.Models;

/// <summary>
/// The filter of the voicemails widget; the mailbox is chosen as its group.
/// </summary>
public class VoicemailsFilter : VoicemailListFilter
{
    public VoicemailsFilter(VoicemailFolder voicemailFolder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
        : base(voicemailFolder, timeFilter, groupFilter, listSort)
    {
    }
}
