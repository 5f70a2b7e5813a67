using CYTEREN.Domain.Services.FmcPhone.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.FmcPhone;

public interface IOneHubFmcPhoneService
{
    IObservable<IChangeSet<OneHubFmcPhone, string>> Connect();
    Task CreateFmcPhoneAsync(string value, int number, bool enabled, bool enabled2, List<OneHubFmcPhoneSchedule> lists);
    Task DeleteFmcPhoneAsync(string id);
    Task DisableFmcPhoneAsync(string value);
    Task EnableFmcPhoneAsync(string value);
    Task<List<OneHubFmcPhone>> GetFmcPhonesAsync();
    Task UpdateFmcPhoneAsync(string id, string value, int number, bool enabled, List<OneHubFmcPhoneSchedule> lists);
}
