using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// ContactsScheme: the blocks and attributes a contact consists of
    /// </summary>
    [DataContract]
    public partial class ContactsScheme
    {
        /// <summary>
        /// Gets or Sets SummaryBlock
        /// </summary>
        [DataMember(Name="summaryBlock", EmitDefaultValue=false)]
        public Block SummaryBlock { get; set; }

        /// <summary>
        /// Gets or Sets DetailBlocks
        /// </summary>
        [DataMember(Name="detailBlocks", EmitDefaultValue=false)]
        public List<Block> DetailBlocks { get; set; }
    }
}
