/*
 * A remote call participant's name, number and user id, all settable.
 */
namespace CYTEREN.Domain.Services.Common;

public class OneHubRemoteParticipant
{
    public string Name { get; set; }
    public string Number { get; set; }
    public string UserId { get; set; }
}
