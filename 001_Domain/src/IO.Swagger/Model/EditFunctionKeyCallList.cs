using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using CYTEREN.Localization;
using SileoLocalization = CYTEREN.Localization.LocalizationResource;

namespace IO.Swagger.Model {
    /// <summary>
    /// EditFunctionKeyCallList
    /// </summary>
    [DataContract]
    public partial class EditFunctionKeyCallList :  IEquatable<EditFunctionKeyCallList>, IValidatableObject
    {
        /// <summary>
        /// Defines CallListRequest
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum CallListRequestEnum
        {
            
            /// <summary>
            /// Enum INCOMING for "INCOMING"
            /// </summary>
            [EnumMember(Value = "INCOMING")]
            [EnumLocalization("EnumCallListRequestEnumINCOMING", typeof(SileoLocalization))]
            INCOMING = 1,
            
            /// <summary>
            /// Enum OUTGOING for "OUTGOING"
            /// </summary>
            [EnumMember(Value = "OUTGOING")]
            [EnumLocalization("EnumCallListRequestEnumOUTGOING", typeof(SileoLocalization))]
            OUTGOING = 2,
            
            /// <summary>
            /// Enum MISSED for "MISSED"
            /// </summary>
            [EnumMember(Value = "MISSED")]
            [EnumLocalization("EnumCallListRequestEnumMISSED", typeof(SileoLocalization))]
            MISSED = 3        }
        /// <summary>
        /// Gets or Sets CallListRequest
        /// </summary>
        [DataMember(Name="callListRequest", EmitDefaultValue=false)]
        public CallListRequestEnum CallListRequest { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyCallList" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected EditFunctionKeyCallList() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKeyCallList" /> class.
        /// </summary>
        /// <param name="callListRequest">callListRequest.</param>
        /// <param name="callListRequests">callListRequests.</param>
        /// <param name="name">name.</param>
        public EditFunctionKeyCallList(CallListRequestEnum callListRequest = default(CallListRequestEnum), List<string> callListRequests = default(List<string>), string name = default(string))
        {
            // The enum members start at 1, so the default callListRequest of 0 names none of
            // INCOMING (1), OUTGOING (2) or MISSED (3).
            this.CallListRequest = callListRequest;
            this.CallListRequests = callListRequests;
            this.Name = name;
        }
        
        /// <summary>
        /// Gets or Sets CallListRequests
        /// </summary>
        [DataMember(Name="callListRequests", EmitDefaultValue=false)]
        public List<string> CallListRequests { get; set; }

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
            sb.Append("class EditFunctionKeyCallList {\n");
            // CallListRequest prints as its member name, or as 0 when it was never set.
            sb.Append("  CallListRequest: ").Append(CallListRequest).Append("\n");
            sb.Append("  CallListRequests: ").Append(CallListRequests).Append("\n");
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
            // StringEnumConverter writes the EnumMember text, for example "MISSED". A
            // CallListRequest of 0 equals the enum default, so EmitDefaultValue=false leaves it
            // out of the JSON.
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
            return this.Equals(input as EditFunctionKeyCallList);
        }

        /// <summary>
        /// Returns true if EditFunctionKeyCallList instances are equal
        /// </summary>
        /// <param name="input">Instance of EditFunctionKeyCallList to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(EditFunctionKeyCallList input)
        {
            if (input == null)
                return false;

            // CallListRequest is a value type, so it is never null and is compared by its number.
            // CallListRequests is compared item by item in order, and a null list matches only
            // another null list.
            return 
                (
                    this.CallListRequest == input.CallListRequest ||
                    this.CallListRequest.Equals(input.CallListRequest)
                ) && 
                (
                    this.CallListRequests == input.CallListRequests ||
                    this.CallListRequests != null && input.CallListRequests != null &&
                    this.CallListRequests.SequenceEqual(input.CallListRequests)
                ) && 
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
                int hashCode = 41;
                // CallListRequest is always folded in, since it cannot be null. An instance with
                // only MISSED set hashes to 41 * 59 + 3 = 2422.
                hashCode = hashCode * 59 + this.CallListRequest.GetHashCode();
                if (this.CallListRequests != null)
                    hashCode = hashCode * 59 + this.CallListRequests.GetHashCode();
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
