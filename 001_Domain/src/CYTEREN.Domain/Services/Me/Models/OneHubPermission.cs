namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPermission
{
    public bool Granted { get; set; }
    public bool IsChanged { get; set; }
    public string Name { get; set; }
}
