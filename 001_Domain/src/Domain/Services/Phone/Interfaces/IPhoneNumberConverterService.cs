using CYTEREN.Domain.Models.Phone;

namespace CYTEREN.Domain.Services.Phone.Interfaces;

public interface IPhoneNumberConverterService
{
	string CleanAndFixDialString(string phoneNumber, PhoneNumberSource phoneNumberSource);
	string StripOwnCountryCodeIfConfigured(string phoneNumber, PhoneNumberSource phoneNumberSource);
}
