/*
 * A single phone number with its kind and a free-text description, as listed in resolved contacts.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccPhoneNumber")]
public class UccPhoneNumber
{
    [DataMember]
    public string Number { get; set; }
    [DataMember]
    public UccPhoneNumberType NumberType { get; set; }
    [DataMember]
    public string Description { get; set; }
}
