namespace CYTEREN.Domain.Services.Authentication.Models;

/// <summary>
/// The connection settings of one login attempt: the older settings the UCI login takes, with the attempt's id and the
/// web port that overrides the one the server names (0: the server's).
/// </summary>
public class ConnectionSettings : CYTEREN.Domain.Models.ConnectionSettings
{
    public ConnectionSettings(string connectionId, string networkHost)
    {
        ConnectionId = connectionId;
        NetworkHost = networkHost;
    }

    public string ConnectionId { get; }

    public int WebPort
    {
        get => int.TryParse(ManualWebPortOverride, out var webPort) ? webPort : 0;
        set => ManualWebPortOverride = value > 0 ? value.ToString() : null;
    }
}
