/*
 * Describes one block of numbers under a prefix, bounded by StartRange and EndRange held as
 * strings. A flag marks federation ranges.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model
{
    [DataContract(Name = "UccLineConfigNumberRange")]
    public class UccLineConfigNumberRange
    {
        [DataMember]
        public string Prefix { get; set; }
        [DataMember]
        public string StartRange { get; set; }
        [DataMember]
        public string EndRange { get; set; }
        [DataMember]
        public bool IsFederation { get; set; }
    }
}
