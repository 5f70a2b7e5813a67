using CYTEREN.Domain.Models.Phone;

namespace CYTEREN.Domain.Services.TAPI.Interfaces;

public interface ITapiService
{
    Task SetLogLevelAsync(int logLevel);
    void SetTapiCallerIdFormat(PhoneNumberFormat callerIdFormat);
}
