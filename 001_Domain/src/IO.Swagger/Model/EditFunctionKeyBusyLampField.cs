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
    /// EditFunctionKeyBusyLampField
    /// </summary>
    [DataContract]
    public partial class EditFunctionKeyBusyLampField :  IEquatable<EditFunctionKeyBusyLampField>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyBusyLampField" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected EditFunctionKeyBusyLampField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyBusyLampField" /> class.
        /// </summary>
        /// <param name="availableAccounts">availableAccounts.</param>
        /// <param name="blfAccountId">blfAccountId.</param>
        /// <param name="blfDisplayInformation">blfDisplayInformation.</param>
        /// <param name="name">name.</param>
        /// <param name="number">number.</param>
        public EditFunctionKeyBusyLampField(List<Account> availableAccounts = default(List<Account>), int? blfAccountId = default(int?), string blfDisplayInformation = default(string), string name = default(string), string number = default(string))
        {
            // Assignment order has no effect, because each target is a plain auto-property with no
            // side effects.
            this.BlfAccountId = blfAccountId;
            this.BlfDisplayInformation = blfDisplayInformation;
            this.Name = name;
            this.Number = number;
            this.AvailableAccounts = availableAccounts;
        }
        
        /// <summary>
        /// Gets or Sets AvailableAccounts
        /// </summary>
        [DataMember(Name="availableAccounts", EmitDefaultValue=false)]
        public List<Account> AvailableAccounts { get; set; }

        /// <summary>
        /// Gets or Sets BlfAccountId
        /// </summary>
        [DataMember(Name="blfAccountId", EmitDefaultValue=false)]
        public int? BlfAccountId { get; set; }


        /// <summary>
        /// Gets or Sets BlfDisplayInformation
        /// </summary>
        [DataMember(Name="blfDisplayInformation", EmitDefaultValue=false)]
        public string BlfDisplayInformation { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        [DataMember(Name="number", EmitDefaultValue=false)]
        public string Number { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class EditFunctionKeyBusyLampField {\n");
            sb.Append("  AvailableAccounts: ").Append(AvailableAccounts).Append("\n");
            // BlfAccountId prints as its number, or as nothing when null.
            sb.Append("  BlfAccountId: ").Append(BlfAccountId).Append("\n");
            sb.Append("  BlfDisplayInformation: ").Append(BlfDisplayInformation).Append("\n");
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("  Number: ").Append(Number).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // BlfAccountId is omitted only when it is null. A value of 0 is still written, because
            // the default of int? is null, not 0.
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
            return this.Equals(input as EditFunctionKeyBusyLampField);
        }

        /// <summary>
        /// Returns true if EditFunctionKeyBusyLampField instances are equal
        /// </summary>
        /// <param name="input">Instance of EditFunctionKeyBusyLampField to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(EditFunctionKeyBusyLampField input)
        {
            if (input == null)
                return false;

            // AvailableAccounts is compared item by item in order using the Equals of Account. An
            // empty list equals another empty list but not null. BlfAccountId matches when both
            // are null or both hold the same number. The strings match on content or when both are
            // null.
            return 
                (
                    this.AvailableAccounts == input.AvailableAccounts ||
                    this.AvailableAccounts != null && input.AvailableAccounts != null &&
                    this.AvailableAccounts.SequenceEqual(input.AvailableAccounts)
                ) && 
                (
                    this.BlfAccountId == input.BlfAccountId ||
                    (this.BlfAccountId != null &&
                    this.BlfAccountId.Equals(input.BlfAccountId))
                ) && 
                (
                    this.BlfDisplayInformation == input.BlfDisplayInformation ||
                    (this.BlfDisplayInformation != null &&
                    this.BlfDisplayInformation.Equals(input.BlfDisplayInformation))
                ) && 
                (
                    this.Name == input.Name ||
                    (this.Name != null &&
                    this.Name.Equals(input.Name))
                ) && 
                (
                    this.Number == input.Number ||
                    (this.Number != null &&
                    this.Number.Equals(input.Number))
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
                // Only null members are skipped, so a BlfAccountId of 0 still contributes. With
                // only BlfAccountId = 0 set, the result is 41 * 59 + 0 = 2419.
                int hashCode = 41;
                if (this.AvailableAccounts != null)
                    hashCode = hashCode * 59 + this.AvailableAccounts.GetHashCode();
                if (this.BlfAccountId != null)
                    hashCode = hashCode * 59 + this.BlfAccountId.GetHashCode();
                if (this.BlfDisplayInformation != null)
                    hashCode = hashCode * 59 + this.BlfDisplayInformation.GetHashCode();
                if (this.Name != null)
                    hashCode = hashCode * 59 + this.Name.GetHashCode();
                if (this.Number != null)
                    hashCode = hashCode * 59 + this.Number.GetHashCode();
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
