using CYTEREN.Domain.Services.Conference.Models;

namespace CYTEREN.Domain.Services.Conference;

public interface IOneHubConferenceService
{
    Task CreateConferenceAsync(string value, DateTime dateTime, OneHubRecurrence recurrence, List<OneHubConferenceParticipant> participants);
    Task DeleteConferenceAsync(string id);
    Task StartConferenceAsync(string id);
    Task UpdateConferenceAsync(string value, string value2, DateTime dateTime, OneHubRecurrence recurrence, List<OneHubConferenceParticipant> participants);
}
