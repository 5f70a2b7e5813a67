using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.AudioRecord.Models;

public class AudioRecordFilter
{
    public OneHubOrderDirection OrderDirection { get; set; }
    public TimeFilter TimeFilter { get; set; }
}
