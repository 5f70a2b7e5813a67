using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace IO.Swagger.Model {
    /// <summary>
    /// MailAddressRest
    /// </summary>
    [DataContract]
    public class MailAddressRest :  IEquatable<MailAddressRest>, IValidatableObject
    {
        // This constructor has been added in order to allow implicit
        // deserialization of this object by Json.NET. Without it the
        // object would be deserialized using the serialization constructor,
        // below, which requires some properties to have been initialized.
        // For a clean way of handling this please refer to:
        //      https://github.com/JamesNK/Newtonsoft.Json/issues/758
        // Idea taken from generated client code written in typescript.
        [Newtonsoft.Json.JsonConstructorAttribute]
        protected MailAddressRest() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="MailAddressRest" /> class.
        /// </summary>
        /// <param name="receiverMailAddress">receiverMailAddress (required).</param>
        public MailAddressRest(string receiverMailAddress = default(string))
        {
            // No null or format check happens here. A null address is stored as given and then
            // left out of ToJson output.
            this.ReceiverMailAddress = receiverMailAddress;
        }
        
        /// <summary>
        /// Gets or Sets ReceiverMailAddress
        /// </summary>
        [DataMember(Name="receiverMailAddress", EmitDefaultValue=false)]
        public string ReceiverMailAddress { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // A null address prints as an empty value after its label.
            StringBuilder sb = new StringBuilder();
            sb.Append("class MailAddressRest {\n");
            sb.Append("  ReceiverMailAddress: ").Append(ReceiverMailAddress).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Produces indented JSON with the single key "receiverMailAddress". When the address
            // is null, the output is "{}".
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // An argument that is not a MailAddressRest, including null, yields false.
            return this.Equals(input as MailAddressRest);
        }

        /// <summary>
        /// Returns true if MailAddressRest instances are equal
        /// </summary>
        /// <param name="input">Instance of MailAddressRest to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(MailAddressRest input)
        {
            if (input == null)
                return false;

            // String == compares the text ordinally, so two addresses that differ only in letter
            // case are unequal.
            return 
                (
                    this.ReceiverMailAddress == input.ReceiverMailAddress ||
                    (this.ReceiverMailAddress != null &&
                    this.ReceiverMailAddress.Equals(input.ReceiverMailAddress))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // With a null address the hash stays 41. Otherwise it is 41 * 59 = 2419 plus the
                // string's hash.
                int hashCode = 41;
                if (this.ReceiverMailAddress != null)
                    hashCode = hashCode * 59 + this.ReceiverMailAddress.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Yields no results, so the address text is not checked for format or emptiness here.
            yield break;
        }
    }
}
