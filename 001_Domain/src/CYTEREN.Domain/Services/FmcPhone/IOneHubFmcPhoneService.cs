/*
 * Contract for the user's FMC phones by id: a change stream and a list of them, creating,
 * updating, enabling, disabling and deleting; the enabled state is a create argument but not an
 * update one.
 */
using CYTEREN.Domain.Services.FmcPhone.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.FmcPhone;

public interface IOneHubFmcPhoneService
{
    IObservable<IChangeSet<OneHubFmcPhone, string>> Connect();
    Task CreateFmcPhoneAsync(string number, int delay, bool confirmByKeypress, bool enabled, List<OneHubFmcPhoneSchedule> fmcPhoneSchedules);
    Task DeleteFmcPhoneAsync(string fmcPhoneId);
    Task DisableFmcPhoneAsync(string fmcPhoneId);
    Task EnableFmcPhoneAsync(string fmcPhoneId);
    Task<List<OneHubFmcPhone>> GetFmcPhonesAsync();
    Task UpdateFmcPhoneAsync(string fmcPhoneId, string number, int delay, bool confirmByKeypress, List<OneHubFmcPhoneSchedule> fmcPhoneSchedules);
}
