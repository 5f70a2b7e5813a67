/*
 * Call record direction. CdrDirectionBoth is its own value 2, not the bitwise combination of 0 and
 * 1.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccCdrCallDirection")]
public enum UccCdrCallDirection
{
    [EnumMember]
    CdrInbound = 0,
    
    [EnumMember]
    CdrOutbound = 1,

    [EnumMember]
    CdrDirectionBoth = 2,
}
