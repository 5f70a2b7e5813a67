/*
 * A list filter for one voicemail folder. It hands the time span, group and sort to ListFilter and
 * maps the chosen folder onto the UCI folder the PBX is asked for. MonitorListFilter copies it for
 * the recorded calls.
 */
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Voicemail.Models;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public class VoicemailListFilter : ListFilter
{
    public VoicemailListFilter(VoicemailFolder folder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending = false)
        : base(timeFilter, groupFilter, isAscending)
    {
        VoicemailFolder = folder;
    }

    public VoicemailListFilter(VoicemailFolder folder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
        : base(timeFilter, groupFilter, listSort)
    {
        VoicemailFolder = folder;
    }

    public VoicemailFolder VoicemailFolder { get; }

    /// <summary>
    /// Archive maps to the private folder and RecordedCalls to its own folder. Any other folder
    /// becomes Voicemail, the same value as VoicemailInbox.
    /// </summary>
    public UciVoiceFolder Folder => VoicemailFolder switch
    {
        VoicemailFolder.Archive => UciVoiceFolder.VoicemailPrivate,
        VoicemailFolder.RecordedCalls => UciVoiceFolder.RecordedCalls,
        _ => UciVoiceFolder.Voicemail
    };

    public UciVoicemailListEntryProperties SortBy => UciVoicemailListEntryProperties.VoicemailId;
}
