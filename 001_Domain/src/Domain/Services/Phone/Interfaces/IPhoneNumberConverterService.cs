using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.Services.Phone.Interfaces;

public interface IPhoneNumberConverterService
{
	string CleanAndFixDialString(string phoneNumber, PhoneNumberSource phoneNumberSource);
	string StripOwnCountryCodeIfConfigured(string phoneNumber, PhoneNumberSource phoneNumberSource);
	string ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource, PhoneNumberFormat phoneNumberFormat);
	void ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource, out string numberWithoutPublicAccessPrefix,
		out string numberWithoutOwnCountryCode, out string canonicalNumber);
	bool HideOwnCountryCode { get; set; }
}
