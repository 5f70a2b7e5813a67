namespace CYTEREN.Domain.Models.Various.Neon;

public enum NeonLauncherStatus
{
    Inactive,
    Launching,
    Active
}
