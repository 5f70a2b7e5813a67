namespace CYTEREN.Domain.Services.Call.ConferenceCall;

/// <summary>Conference calls of the own user; their actions go through the phone service.</summary>
public class OneHubConferenceCallService : IOneHubConferenceCallService
{
}
