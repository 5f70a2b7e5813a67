/*
 * An immutable conference participant. ConferencesService fills ParticipantId and UserId with the
 * same user id text, which is empty for outside participants. OneHubConferenceService sends UserId
 * only when it parses as an integer, and drops ParticipantId and DisplayName.
 */
namespace CYTEREN.Domain.Services.Conference.Models;

public class OneHubConferenceParticipant
{
    public OneHubConferenceParticipant(string participantId, string userId, string displayName, string phoneNumber, bool isModerator,
        bool callOnStart, string emailAddress)
    {
        ParticipantId = participantId;
        UserId = userId;
        DisplayName = displayName;
        PhoneNumber = phoneNumber;
        IsModerator = isModerator;
        CallOnStart = callOnStart;
        EmailAddress = emailAddress;
    }

    public bool CallOnStart { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }
    public bool IsModerator { get; }
    public string ParticipantId { get; }
    public string PhoneNumber { get; }
    public string UserId { get; }
}
