/*
 * Kinds of phone number. Other is zero, the default for an unset value.
 */
namespace CYTEREN.Domain.Models.Phone;

public enum UciPhoneNumberType
{
    PhoneNumberOther,
    PhoneNumberInternal,
    PhoneNumberOffice,
    PhoneNumberCompany,
    PhoneNumberMobile,
    PhoneNumberHome,
    PhoneNumberFax
}
