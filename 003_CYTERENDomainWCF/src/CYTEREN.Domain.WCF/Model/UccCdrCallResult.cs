/*
 * Call record result. CdrResultBoth is its own value 2, not a combination of the other two.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccCdrCallResult")]
public enum UccCdrCallResult
{
    [EnumMember]
    CdrAnswered = 0,

    [EnumMember]
    CdrMissed = 1,

    [EnumMember]
    CdrResultBoth = 2,
}
