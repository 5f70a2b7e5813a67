using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Contact: an address book entry with its tags and blocks of attributes
    /// </summary>
    [DataContract]
    public partial class Contact
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or Sets Editable
        /// </summary>
        [DataMember(Name="editable", EmitDefaultValue=false)]
        public bool? Editable { get; set; }

        /// <summary>
        /// Gets or Sets JabberId
        /// </summary>
        [DataMember(Name="jabberId", EmitDefaultValue=false)]
        public string JabberId { get; set; }

        /// <summary>
        /// The account of a contact that is a user of the PBX
        /// </summary>
        [DataMember(Name="accountId", EmitDefaultValue=false)]
        public int? AccountId { get; set; }

        /// <summary>
        /// Gets or Sets Tags
        /// </summary>
        [DataMember(Name="tags", EmitDefaultValue=false)]
        public List<Tag> Tags { get; set; }

        /// <summary>
        /// Gets or Sets Blocks
        /// </summary>
        [DataMember(Name="blocks", EmitDefaultValue=false)]
        public List<Block> Blocks { get; set; }
    }
}
