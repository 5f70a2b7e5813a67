/*
 * Marker contract for the conference call service; it declares no members.
 */
namespace CYTEREN.Domain.Services.Call.ConferenceCall;

public interface IOneHubConferenceCallService
{
}
