using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    [DataContract]
    public partial class FunctionKeySet : IEquatable<FunctionKeySet>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionKeySet" /> class
        /// for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        protected FunctionKeySet() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionKeySet" /> class.
        /// </summary>
        /// <param name="id">id.</param>
        /// <param name="keyOrder">keyOrder.</param>
        /// <param name="name">The function key set name.</param>
        public FunctionKeySet(string id = null, List<string> keyOrder = null, string name = null)
        {
            // The list is stored, not copied. Later edits to the caller's list change KeyOrder,
            // Equals and the hash code.
            this.Id = id;
            this.KeyOrder = keyOrder;
            this.Name = name;
        }
        
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }
        /// <summary>
        /// Gets or Sets KeyOrder
        /// </summary>
        [DataMember(Name="keyOrder", EmitDefaultValue=false)]
        public List<string> KeyOrder { get; set; }
        /// <summary>
        /// The function key set name
        /// </summary>
        /// <value>The function key set name</value>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class FunctionKeySet {\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            // Appending a List writes its type name, not its items.
            sb.Append("  KeyOrder: ").Append(KeyOrder).Append("\n");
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
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            return this.Equals(input as FunctionKeySet);
        }

        /// <summary>
        /// Returns true if FunctionKeySet instances are equal
        /// </summary>
        /// <param name="input">Instance of FunctionKeySet to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionKeySet input)
        {
            if (input == null)
                return false;

            // Fields that are both null count as equal. A null KeyOrder never equals an empty one.
            // KeyOrder is compared item by item in order, so ["a","b"] differs from ["b","a"].
            // Strings compare ordinally, case-sensitive.
            return 
                (
                    this.Id == input.Id ||
                    (this.Id != null && this.Id.Equals(input.Id))
                ) && 
                (
                    this.KeyOrder == input.KeyOrder ||
                    this.KeyOrder != null && input.KeyOrder != null &&
                    this.KeyOrder.SequenceEqual(input.KeyOrder)
                ) && 
                (
                    this.Name == input.Name ||
                    (this.Name != null && this.Name.Equals(input.Name))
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
                // Null fields are skipped. KeyOrder is folded by content in order, so equal lists
                // in different instances hash alike, matching Equals. For an empty KeyOrder with
                // null Id and Name: 41 * 59 + 17 = 2436.
                int hashCode = 41;
                if (this.Id != null)
                    hashCode = hashCode * 59 + this.Id.GetHashCode();
                if (this.KeyOrder != null)
                    hashCode = hashCode * 59 + this.KeyOrder.Aggregate(17, (h, s) => unchecked(h * 31 + (s == null ? 0 : s.GetHashCode())));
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
            // There are no rules, so every instance validates.
            yield break;
        }
    }
}
