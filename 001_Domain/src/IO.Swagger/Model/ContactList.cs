using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// ContactList: a page of contact summaries with the schema of their values
    /// </summary>
    [DataContract]
    public partial class ContactList
    {
        /// <summary>
        /// Gets or Sets Contacts
        /// </summary>
        [DataMember(Name="contacts", EmitDefaultValue=false)]
        public List<ContactSummary> Contacts { get; set; }

        /// <summary>
        /// The attributes of the summary values, in their order
        /// </summary>
        [DataMember(Name="summaryBlockSchema", EmitDefaultValue=false)]
        public Block SummaryBlockSchema { get; set; }

        /// <summary>
        /// The attributes of the phone number values, in their order
        /// </summary>
        [DataMember(Name="phoneNumbersBlockSchema", EmitDefaultValue=false)]
        public Block PhoneNumbersBlockSchema { get; set; }
    }
}
