/*
 * Carries the user's internal phone number, null when no user loads.
 */
namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPhoneNumbersConfig
{
    public OneHubPhoneNumber InternalPhoneNumber { get; set; }
}
