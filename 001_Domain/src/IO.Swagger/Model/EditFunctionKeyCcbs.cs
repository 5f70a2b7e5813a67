using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using CYTEREN.Localization;
using SileoLocalization = CYTEREN.Localization.LocalizationResource;

namespace IO.Swagger.Model {
    /// <summary>
    /// EditFunctionKeyCcbs
    /// </summary>
    [DataContract]
    public partial class EditFunctionKeyCcbs :  IEquatable<EditFunctionKeyCcbs>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyCcbs" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected EditFunctionKeyCcbs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyCcbs" /> class.
        /// </summary>
        /// <param name="name">name.</param>
        public EditFunctionKeyCcbs(string name = default(string))
        {
            // A null name is accepted and stored unchanged.
            this.Name = name;
        }
        
        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class EditFunctionKeyCcbs {\n");
            // A null Name leaves the label followed by an empty value.
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // With Name null the member is omitted, so the output is an empty JSON object.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

       
        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as cast yields null for a null argument or another type, so both return false.
            return this.Equals(input as EditFunctionKeyCcbs);
        }

        /// <summary>
        /// Returns true if EditFunctionKeyCcbs instances are equal
        /// </summary>
        /// <param name="input">Instance of EditFunctionKeyCcbs to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(EditFunctionKeyCcbs input)
        {
            if (input == null)
                return false;

            // String == compares content, so equal names, or two null names, match at once. The
            // Equals call is reached only when the two differ.
            return 
                (
                    this.Name == input.Name ||
                    (this.Name != null &&
                    this.Name.Equals(input.Name))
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
                // With Name null the hash stays 41. Otherwise it is 2419 plus the hash of Name.
                int hashCode = 41;
                if (this.Name != null)
                    hashCode = hashCode * 59 + this.Name.GetHashCode();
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
            // No member carries a constraint, so this yields no results and validation always
            // succeeds.
            yield break;
        }
    }

}
