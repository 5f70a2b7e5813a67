using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.Services.Call.Phone.Interfaces;

public interface IPhoneNumberConverterService
{
	string CleanAndFixDialString(string phoneNumber, PhoneNumberSource phoneNumberSource);
	string StripOwnCountryCodeIfConfigured(string phoneNumber, PhoneNumberSource phoneNumberSource);
	string ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource, PhoneNumberFormat phoneNumberFormat);
	void ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource, out string numberWithoutPublicAccessPrefix,
		out string numberWithoutOwnCountryCode, out string canonicalNumber);
	/// <summary>Whether the number can be dialled: it is neither empty nor invalid once cleaned for its source.</summary>
	bool IsValidPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource);
	bool HideOwnCountryCode { get; set; }
}
