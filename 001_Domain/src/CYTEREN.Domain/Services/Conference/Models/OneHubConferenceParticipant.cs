namespace CYTEREN.Domain.Services.Conference.Models;

public class OneHubConferenceParticipant
{
    public bool CallOnStart { get; set; }
    public string DisplayName { get; set; }
    public string EmailAddress { get; set; }
    public bool IsModerator { get; set; }
    public string ParticipantId { get; set; }
    public string PhoneNumber { get; set; }
    public string UserId { get; set; }
}
