using CYTEREN.Domain.Services.Call.Models;

namespace CYTEREN.Domain.Services.Presence.Models;

/// <summary>
/// A call of a user or group, as its presence shows it.
/// </summary>
public class OneHubTelephonyDetail
{
    public OneHubTelephonyDetail(string name, string number, OneHubCallState callState, TimeSpan duration, bool suppressed)
    {
        Name = name;
        Number = number;
        CallState = callState;
        StartTimestamp = DateTime.Now - duration;
        Suppressed = suppressed;
    }

    public OneHubCallState CallState { get; }
    public string Name { get; }
    public string Number { get; }
    public DateTime StartTimestamp { get; }
    public bool Suppressed { get; }
}
