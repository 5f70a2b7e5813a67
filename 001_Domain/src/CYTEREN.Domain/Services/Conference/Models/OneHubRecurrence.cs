namespace CYTEREN.Domain.Services.Conference.Models;

public enum OneHubRecurrence
{
    OneTimeEvent
}
