/*
 * Sends conference changes to the REST conferences service on behalf of the own user, whose id is
 * looked up on every operation. The create and update paths convert their arguments into a
 * ManagedConference. The update, delete and start paths parse the conference id string with
 * int.Parse, so a non-numeric id throws FormatException.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Conference;

/// <summary>Creates, edits, starts and deletes the managed conferences of the own user through the REST conferences service.</summary>
public class OneHubConferenceService : IOneHubConferenceService
{
    private IRestConferencesService? _restConferencesService;
    private IRestUsersService? _restUsersService;

    public OneHubConferenceService(IRestConferencesService? restConferencesService = null, IRestUsersService? restUsersService = null)
    {
        _restConferencesService = restConferencesService;
        _restUsersService = restUsersService;
    }

    private IRestConferencesService RestConferencesService => _restConferencesService ??= _restConferencesService.EnsureService();

    private IRestUsersService RestUsersService => _restUsersService ??= _restUsersService.EnsureService();

    /// <summary>
    /// A null id is passed because a new conference has none yet.
    /// </summary>
    public async Task CreateConferenceAsync(string conferenceName, DateTime startTime, OneHubRecurrence recurrence,
        List<OneHubConferenceParticipant> participants) =>
        await RestConferencesService.CreateConferenceAsync(ToManagedConference(null, conferenceName, startTime, recurrence, participants),
            await GetOwnUserIdAsync());

    /// <summary>
    /// The id is parsed and the conference built before the user request, so a bad id throws
    /// without any REST call. In delete and start, the user request runs before the parse.
    /// </summary>
    public async Task UpdateConferenceAsync(string conferenceId, string conferenceName, DateTime startTime, OneHubRecurrence recurrence,
        List<OneHubConferenceParticipant> participants) =>
        await RestConferencesService.EditConferenceAsync(
            ToManagedConference(int.Parse(conferenceId), conferenceName, startTime, recurrence, participants), await GetOwnUserIdAsync());

    public async Task DeleteConferenceAsync(string conferenceId) =>
        await RestConferencesService.DeleteConferenceAsync(await GetOwnUserIdAsync(), int.Parse(conferenceId));

    public async Task StartConferenceAsync(string conferenceId) =>
        await RestConferencesService.StartConferenceAsync(await GetOwnUserIdAsync(), int.Parse(conferenceId));

    /// <summary>
    /// Fetched anew on every call; a missing own user yields null, which is passed on unchanged.
    /// </summary>
    private async Task<int?> GetOwnUserIdAsync() => (await RestUsersService.GetOwnUserAsync())?.Id;

    /// <summary>
    /// Recurrence is cast through int to OccurrenceEnum, relying on equal numeric values, and the
    /// start time goes through TimeUtils.ToJavaTimeStamp. A participant's UserId becomes an int
    /// only when it parses, so "42" gives 42 while "" gives null.
    /// </summary>
    private static ManagedConference ToManagedConference(int? conferenceId, string conferenceName, DateTime startTime,
        OneHubRecurrence recurrence, List<OneHubConferenceParticipant> participants) =>
        new(conferenceId, conferenceName, (ManagedConference.OccurrenceEnum)(int)recurrence, TimeUtils.ToJavaTimeStamp(startTime),
            participants.Select(participant => new ManagedConferenceParticipant
                {
                    UserId = int.TryParse(participant.UserId, out var userId) ? userId : null,
                    IsModerator = participant.IsModerator,
                    PhoneNumber = participant.PhoneNumber,
                    EmailAddress = participant.EmailAddress,
                    CallOnStart = participant.CallOnStart
                })
                .ToList());
}
