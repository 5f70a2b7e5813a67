/*
 * Reads one user's phone-number configuration and a single phone number by id; either result may
 * be null.
 */
using IO.Swagger.Model;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestPhoneNumbersService
{
	Task<PhoneNumberConfig?> GetPhoneNumberConfigAsync(int userId);
	Task<PhoneNumber?> GetPhoneNumber(int phoneNumberId);
}
