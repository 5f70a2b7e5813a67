using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Voicemail.Models;

public class VoicemailsFilter
{
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public OneHubOrderDirection OrderDirection { get; set; }
    public TimeFilter TimeFilter { get; set; }
    public VoicemailFolder VoicemailFolder { get; set; }
}
