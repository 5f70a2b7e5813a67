using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

/// <summary>
/// Explicit values 0 to 7. The default value is IsUciCallerId, so an unset field looks like a
/// caller ID source.
/// </summary>
[DataContract(Name = "UccPhoneNumberSource")]
public enum UccPhoneNumberSource
{
    [EnumMember]
    IsUciCallerId = 0,  // Phone number was provided as caller ID

    [EnumMember]
    IsUciCallList = 1,  // Phone number was provided by the call list

    [EnumMember]
    IsUserInput = 2,    // Phone number was provided by user input

    [EnumMember]
    IsFromTapi = 3,     // Phone number was provided by TAPI

    [EnumMember]
    IsFromOffice = 4,   // Phone number was provided by Office

    [EnumMember]
    IsFromAddressbook = 5,      // Phone number was provided by the Cyteren Address book

    [EnumMember]
    IsFromCRM = 6,      // Phone number was provided by an external CRM plugin

    [EnumMember]
    IsFromUnknownSource = 7     // Phone number was provided by an external resolver plugin
}
