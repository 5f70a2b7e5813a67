using CYTEREN.Domain.Services.Call.Models;

namespace CYTEREN.Domain.Services.Presence.Models;

public class OneHubTelephonyDetail
{
    public OneHubCallState CallState { get; set; }
    public DateTime StartTimestamp { get; set; }
    public bool Suppressed { get; set; }
}
