namespace CYTEREN.Domain.Services.Conference.Models;

/// <summary>How often a managed conference takes place; the values are those of the PBX's occurrence.</summary>
public enum OneHubRecurrence
{
    OneTimeEvent = 1
}
