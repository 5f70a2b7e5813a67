using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Voicemail.Models;

namespace CYTEREN.Domain.Services.AudioRecord.Models;

/// <summary>
/// The filter of the audio records widget: the recorded calls of a time span, in an order.
/// </summary>
public class AudioRecordFilter : MonitorListFilter
{
    public AudioRecordFilter(TimeFilter timeFilter, ListSort listSort)
        : base(new VoicemailListFilter(VoicemailFolder.RecordedCalls, timeFilter, GroupFilter.All, listSort))
    {
    }
}
