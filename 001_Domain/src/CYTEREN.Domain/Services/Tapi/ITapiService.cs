/*
 * Sets the telephony-interface log level asynchronously and chooses the phone-number format used
 * for caller IDs.
 */
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.Services.Tapi;

public interface ITapiService
{
    Task SetLogLevelAsync(int logLevel);
    void SetTapiCallerIdFormat(PhoneNumberFormat callerIdFormat);
}
