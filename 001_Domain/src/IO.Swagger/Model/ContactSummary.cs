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
    /// ContactSummary
    /// </summary>
    [DataContract]
    public partial class ContactSummary :  IEquatable<ContactSummary>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactSummary" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected ContactSummary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactSummary" /> class.
        /// </summary>
        /// <param name="additionalValues">additionalValues.</param>
        /// <param name="id">id.</param>
        /// <param name="phoneNumberValues">phoneNumberValues.</param>
        /// <param name="summaryValues">summaryValues.</param>
        public ContactSummary(Dictionary<string, string> additionalValues = default(Dictionary<string, string>), string id = default(string), List<string> phoneNumberValues = default(List<string>), List<string> summaryValues = default(List<string>))
        {
            // References are stored as given, not copied, so later changes to a passed list or
            // dictionary show up in this instance and in its equality.
            this.AdditionalValues = additionalValues;
            this.Id = id;
            this.PhoneNumberValues = phoneNumberValues;
            this.SummaryValues = summaryValues;
        }
        
        /// <summary>
        /// Gets or Sets AdditionalValues
        /// </summary>
        [DataMember(Name="additionalValues", EmitDefaultValue=false)]
        public Dictionary<string, string> AdditionalValues { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or Sets PhoneNumberValues
        /// </summary>
        [DataMember(Name="phoneNumberValues", EmitDefaultValue=false)]
        public List<string> PhoneNumberValues { get; set; }

        /// <summary>
        /// Gets or Sets SummaryValues
        /// </summary>
        [DataMember(Name="summaryValues", EmitDefaultValue=false)]
        public List<string> SummaryValues { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // A null member appends nothing, which leaves its label followed by an empty value.
            var sb = new StringBuilder();
            sb.Append("class ContactSummary {\n");
            sb.Append("  AdditionalValues: ").Append(AdditionalValues).Append("\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            sb.Append("  PhoneNumberValues: ").Append(PhoneNumberValues).Append("\n");
            sb.Append("  SummaryValues: ").Append(SummaryValues).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Null members are left out of the JSON because every DataMember sets EmitDefaultValue
            // to false.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

       
        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as cast yields null both for a null argument and for any other type, so either
            // case returns false.
            return this.Equals(input as ContactSummary);
        }

        /// <summary>
        /// Returns true if ContactSummary instances are equal
        /// </summary>
        /// <param name="input">Instance of ContactSummary to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ContactSummary input)
        {
            if (input == null)
                return false;

            // Each group is true when both sides are the same reference or both are null.
            // Otherwise the collections are compared item by item in order, and Id by string
            // content. A null on one side only makes the group false.
            return 
                (
                    this.AdditionalValues == input.AdditionalValues ||
                    this.AdditionalValues != null && input.AdditionalValues != null &&
                    this.AdditionalValues.SequenceEqual(input.AdditionalValues)
                ) && 
                (
                    this.Id == input.Id ||
                    (this.Id != null &&
                    this.Id.Equals(input.Id))
                ) && 
                (
                    this.PhoneNumberValues == input.PhoneNumberValues ||
                    this.PhoneNumberValues != null && input.PhoneNumberValues != null &&
                    this.PhoneNumberValues.SequenceEqual(input.PhoneNumberValues)
                ) && 
                (
                    this.SummaryValues == input.SummaryValues ||
                    this.SummaryValues != null && input.SummaryValues != null &&
                    this.SummaryValues.SequenceEqual(input.SummaryValues)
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
                // Start at 41 and fold each non-null member in as hash * 59 + member hash,
                // wrapping on overflow. With every member null the result stays 41. With only Id
                // set it is 2419 + the hash of Id.
                int hashCode = 41;
                if (this.AdditionalValues != null)
                    hashCode = hashCode * 59 + this.AdditionalValues.GetHashCode();
                if (this.Id != null)
                    hashCode = hashCode * 59 + this.Id.GetHashCode();
                if (this.PhoneNumberValues != null)
                    hashCode = hashCode * 59 + this.PhoneNumberValues.GetHashCode();
                if (this.SummaryValues != null)
                    hashCode = hashCode * 59 + this.SummaryValues.GetHashCode();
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
            // No member carries a constraint, so this yields no results and validation of any
            // instance succeeds.
            yield break;
        }
    }

}
