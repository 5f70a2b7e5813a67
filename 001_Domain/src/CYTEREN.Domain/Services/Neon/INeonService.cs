/*
 * Launches the meeting client with an optional meeting id, token, display name and password, plus
 * lobby and mute flags. It reports launcher status through an observable, fetches authentication
 * that may be null, and derives a token string from a custom token.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Various.Neon;

namespace CYTEREN.Domain.Services.Neon;

public interface INeonService
{
	IObservable<NeonLauncherStatus> NeonLauncherStatusChanged { get; }

	Task TryLaunchNeonAsync(string? meetingId = null, string? token = null, string? displayName = null, string? joinPassword = null,
							bool skipLobby = false, bool muteMicrophone = false, bool muteCamera = false);

	Task<NeonAuthentication?> GetAuthentication();

	string GetToken(string customNeonToken);
}
