namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPermission
{
    public OneHubPermission(string name, bool granted, bool isChanged)
    {
        Name = name;
        Granted = granted;
        IsChanged = isChanged;
    }

    public bool Granted { get; }

    /// <summary>
    /// Whether the permission changed while the user was logged in (not by the login or logout).
    /// </summary>
    public bool IsChanged { get; }

    public string Name { get; }
}
