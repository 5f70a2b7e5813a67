/*
 * A named entry with several kinds of phone numbers, returned inside function-key search results.
 * Any of its string fields may be null.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccFunctionKey")]
public class UccFunctionKey
{
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string HomePhone { get; set; }
    [DataMember]
    public string InternalPhone { get; set; }
    [DataMember]
    public string MobilePhone { get; set; }
    [DataMember]
    public string Phone { get; set; }
    [DataMember]
    public string Phone2 { get; set; }
}
