/*
 * FMC schedule weekdays, listed alphabetically rather than in week order.
 */
namespace CYTEREN.Domain.Services.FmcPhone.Models;

public enum OneHubDayOfWeek
{
    Friday,
    Monday,
    Saturday,
    Sunday,
    Thursday,
    Tuesday,
    Wednesday
}
