/*
 * Conference operations by id string. The implementation parses ids as integers and sends them to
 * the REST service with the own user's id, so non-numeric ids throw.
 */
using CYTEREN.Domain.Services.Conference.Models;

namespace CYTEREN.Domain.Services.Conference;

public interface IOneHubConferenceService
{
    Task CreateConferenceAsync(string conferenceName, DateTime startTime, OneHubRecurrence recurrence, List<OneHubConferenceParticipant> participants);
    Task DeleteConferenceAsync(string conferenceId);
    Task StartConferenceAsync(string conferenceId);
    Task UpdateConferenceAsync(string conferenceId, string conferenceName, DateTime startTime, OneHubRecurrence recurrence, List<OneHubConferenceParticipant> participants);
}
