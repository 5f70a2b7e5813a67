/*
 * Category of a phone number, serialised as a data contract with explicit values 0 to 8.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccPhoneNumberType")]
public enum UccPhoneNumberType
{
    [EnumMember]
    PhoneNumberInternal = 0,

    [EnumMember]
    PhoneNumberOffice = 1,

    [EnumMember]
    PhoneNumberCompany = 2,

    [EnumMember]
    PhoneNumberMobile = 3,

    [EnumMember]
    PhoneNumberHome = 4,

    [EnumMember]
    PhoneNumberOther = 5,

    [EnumMember]
    PhoneNumberFax = 6,

    [EnumMember]
    PhoneNumberFaxHome = 7,

    [EnumMember]
    PhoneNumberFaxOther = 8
}
