/*
 * States of the launcher. Started and StoppedOk are aliases of Active and Inactive.
 */
namespace CYTEREN.Domain.Models.Various.Neon;

public enum NeonLauncherStatus
{
    Inactive,
    Launching,
    Active,
    Started = Active,
    StoppedOk = Inactive
}
