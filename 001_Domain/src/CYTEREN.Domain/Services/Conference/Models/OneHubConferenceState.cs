/*
 * ConferencesService picks Running if active, else Waiting if alive, else Ended.
 */
namespace CYTEREN.Domain.Services.Conference.Models;

public enum OneHubConferenceState
{
    Ended,
    Running,
    Waiting
}
