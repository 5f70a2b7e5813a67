/*
 * Keeps a keyed cache of the own user's managed conferences and rebuilds it on each LoadAsync. The
 * own user id, the conference summaries, each summary's details and the users behind its
 * participants are fetched in turn from the REST services. The results are converted to
 * OneHubConference objects and swapped into the cache at once. Connect exposes the cache's change
 * stream.
 */
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Conferences;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Conference;

/// <summary>The managed conferences the own user takes part in, as the REST conferences service lists them when loaded.</summary>
public class ConferencesService : IConferencesService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by the conference id string, so of two conferences with the same id only the later one
    /// is kept.
    /// </summary>
    private readonly SourceCache<OneHubConference, string> _conferences = new(conference => conference.Id);
    private IRestConferencesService? _restConferencesService;
    private IRestUsersService? _restUsersService;

    public ConferencesService(IRestConferencesService? restConferencesService = null, IRestUsersService? restUsersService = null)
    {
        _restConferencesService = restConferencesService;
        _restUsersService = restUsersService;
    }

    private IRestConferencesService RestConferencesService => _restConferencesService ??= _restConferencesService.EnsureService();

    private IRestUsersService RestUsersService => _restUsersService ??= _restUsersService.EnsureService();

    public IObservable<IChangeSet<OneHubConference, string>> Connect() => _conferences.Connect();

    public async Task LoadAsync()
    {
        // A missing own user gives a null id, which is still passed to the REST calls.
        var userId = (await RestUsersService.GetOwnUserAsync())?.Id;
        // A null summary list is treated as empty, which ends with an empty cache.
        var summaries = await RestConferencesService.GetConferencesAsync(userId) ?? [];
        var conferences = new List<OneHubConference>();
        foreach (var summary in summaries)
        {
            // Details are fetched one summary at a time; a summary without details is left out.
            var details = await RestConferencesService.GetConferenceDetailsAsync(summary, userId);
            if (details != null)
            {
                conferences.Add(await ToConferenceAsync(details));
            }
        }

        Logger.Info($"{conferences.Count} conferences");
        // The cache is only touched after every fetch has succeeded, so an exception leaves the
        // previous conferences in place. Clearing and adding in one Edit drops conferences that no
        // longer exist.
        _conferences.Edit(cache =>
        {
            cache.Clear();
            cache.AddOrUpdate(conferences);
        });
    }

    private async Task<OneHubConference> ToConferenceAsync(RestManagedConference conference)
    {
        var participants = new List<OneHubConferenceParticipant>();
        foreach (var participant in conference.Participants ?? [])
        {
            // Each participant with a user id costs one user request. Participants without one get
            // an empty id and an empty display name.
            var user = participant.UserId is { } userId ? await RestUsersService.GetUserAsync(userId) : null;
            var userIdText = participant.UserId?.ToString() ?? string.Empty;
            // The user id text serves as both participant id and user id. The display name is
            // "First Family" trimmed, so a missing first name leaves just the family name.
            participants.Add(new OneHubConferenceParticipant(userIdText, userIdText,
                user == null ? string.Empty : $"{user.FirstName} {user.FamilyName}".Trim(), participant.PhoneNumber ?? string.Empty,
                participant.IsModerator ?? false, participant.CallOnStart ?? false, participant.EmailAddress ?? string.Empty));
        }

        // Recurrence is cast through int and relies on matching numeric values. The state is
        // Running when active, otherwise Waiting when alive, otherwise Ended; for example,
        // inactive but alive gives Waiting.
        return new OneHubConference
        {
            Id = conference.Id.ToString(),
            Name = conference.Name,
            StartTime = conference.StartTime,
            Recurrence = (OneHubRecurrence)(int)conference.Occurrence,
            ConferenceParticipants = participants,
            IsModerator = conference.IsModerator,
            CanStart = conference.CanStart,
            ConferenceState = conference.IsActive ? OneHubConferenceState.Running
                : conference.IsAlive ? OneHubConferenceState.Waiting : OneHubConferenceState.Ended
        };
    }
}
