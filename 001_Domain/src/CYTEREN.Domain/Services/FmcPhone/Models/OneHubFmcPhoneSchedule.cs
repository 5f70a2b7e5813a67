/*
 * One FMC time window: from and to times on the listed weekdays.
 */
namespace CYTEREN.Domain.Services.FmcPhone.Models;

public class OneHubFmcPhoneSchedule
{
    public TimeSpan From { get; set; }
    public TimeSpan To { get; set; }
    public List<OneHubDayOfWeek> Weekdays { get; set; }
}
