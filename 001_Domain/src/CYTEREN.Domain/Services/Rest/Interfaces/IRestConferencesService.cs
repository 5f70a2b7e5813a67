/*
 * Manages conferences over REST: listing summaries, expanding one summary into details, creating,
 * editing, deleting and starting a conference, and reading defaults. Every call except the
 * defaults lookup takes a nullable user id, and delete and start identify the conference by a
 * nullable id.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Conferences;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestConferencesService
{
	Task<List<ManagedConferenceSummary>> GetConferencesAsync(int? userId);
	Task<RestManagedConference> GetConferenceDetailsAsync(ManagedConferenceSummary conferenceSummary, int? userId);
	Task CreateConferenceAsync(ManagedConference managedConference, int? userId);
	Task EditConferenceAsync(ManagedConference managedConference, int? userId);
	Task<ConferenceConfiguration?> GetConferenceDefaultsAsync();
	Task DeleteConferenceAsync(int? userId, int? conferenceId);
	Task StartConferenceAsync(int? userId, int? conferenceId);
}
