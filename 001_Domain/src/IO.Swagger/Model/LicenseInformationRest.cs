/*
 * Holds licence counts as nullable integers, together with an update option, in a form that can be
 * converted to and from JSON. The constructor stores each optional argument in its property. The
 * DataMember attributes give each property its JSON name, and EmitDefaultValue=false lets null
 * members be left out of the output. Equals compares all nine properties with null-aware checks,
 * and GetHashCode folds the same nine properties, so two equal instances produce the same hash.
 * Validation never reports a problem.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace IO.Swagger.Model {
    /// <summary>
    /// LicenseInformationRest
    /// </summary>
    [DataContract]
    public class LicenseInformationRest :  IEquatable<LicenseInformationRest>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInformationRest" /> class.
        /// </summary>
        /// <param name="availableTerminalLicenses">availableTerminalLicenses.</param>
        /// <param name="availableUccLicenses">availableUccLicenses.</param>
        /// <param name="availableUserLicenses">availableUserLicenses.</param>
        /// <param name="availableUserLightLicenses">availableUserLightLicenses.</param>
        /// <param name="licensedLightUsers">licensedLightUsers.</param>
        /// <param name="licensedTerminalUsers">licensedTerminalUsers.</param>
        /// <param name="licensedUccUsers">licensedUccUsers.</param>
        /// <param name="licensedUsers">licensedUsers.</param>
        /// <param name="updateOption">updateOption.</param>
        public LicenseInformationRest(int? availableTerminalLicenses = default(int?), int? availableUccLicenses = default(int?), int? availableUserLicenses = default(int?), int? availableUserLightLicenses = default(int?), int? licensedLightUsers = default(int?), int? licensedTerminalUsers = default(int?), int? licensedUccUsers = default(int?), int? licensedUsers = default(int?), UpdateOptionRest updateOption = default(UpdateOptionRest))
        {
            // Every parameter defaults to null, so calling the constructor with no arguments gives
            // an instance whose nine properties are all null. Each argument is assigned directly,
            // with no range or sign check, so negative counts are stored as given.
            this.AvailableTerminalLicenses = availableTerminalLicenses;
            this.AvailableUccLicenses = availableUccLicenses;
            this.AvailableUserLicenses = availableUserLicenses;
            this.AvailableUserLightLicenses = availableUserLightLicenses;
            this.LicensedLightUsers = licensedLightUsers;
            this.LicensedTerminalUsers = licensedTerminalUsers;
            this.LicensedUccUsers = licensedUccUsers;
            this.LicensedUsers = licensedUsers;
            // The update option is stored as passed, with no null check. A null value is allowed,
            // and it is then skipped in hashing and omitted from serialized output.
            this.UpdateOption = updateOption;
        }
        
        /// <summary>
        /// Gets or Sets AvailableTerminalLicenses
        /// </summary>
        [DataMember(Name="availableTerminalLicenses", EmitDefaultValue=false)]
        public int? AvailableTerminalLicenses { get; set; }

        /// <summary>
        /// Gets or Sets AvailableUccLicenses
        /// </summary>
        [DataMember(Name="availableUccLicenses", EmitDefaultValue=false)]
        public int? AvailableUccLicenses { get; set; }

        /// <summary>
        /// Gets or Sets AvailableUserLicenses
        /// </summary>
        [DataMember(Name="availableUserLicenses", EmitDefaultValue=false)]
        public int? AvailableUserLicenses { get; set; }

        /// <summary>
        /// Gets or Sets AvailableUserLightLicenses
        /// </summary>
        [DataMember(Name="availableUserLightLicenses", EmitDefaultValue=false)]
        public int? AvailableUserLightLicenses { get; set; }

        /// <summary>
        /// Gets or Sets LicensedLightUsers
        /// </summary>
        [DataMember(Name="licensedLightUsers", EmitDefaultValue=false)]
        public int? LicensedLightUsers { get; set; }

        /// <summary>
        /// Gets or Sets LicensedTerminalUsers
        /// </summary>
        [DataMember(Name="licensedTerminalUsers", EmitDefaultValue=false)]
        public int? LicensedTerminalUsers { get; set; }

        /// <summary>
        /// Gets or Sets LicensedUccUsers
        /// </summary>
        [DataMember(Name="licensedUccUsers", EmitDefaultValue=false)]
        public int? LicensedUccUsers { get; set; }

        /// <summary>
        /// Gets or Sets LicensedUsers
        /// </summary>
        [DataMember(Name="licensedUsers", EmitDefaultValue=false)]
        public int? LicensedUsers { get; set; }

        /// <summary>
        /// Gets or Sets UpdateOption
        /// </summary>
        [DataMember(Name="updateOption", EmitDefaultValue=false)]
        public UpdateOptionRest UpdateOption { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Builds a readable multi-line dump with one "Name: value" line per property, in
            // declaration order.
            StringBuilder sb = new StringBuilder();
            sb.Append("class LicenseInformationRest {\n");
            // A null int? boxes to null, and StringBuilder.Append(object) adds nothing for null.
            // An unset count therefore prints as "  AvailableTerminalLicenses: " followed directly
            // by the newline.
            sb.Append("  AvailableTerminalLicenses: ").Append(AvailableTerminalLicenses).Append("\n");
            sb.Append("  AvailableUccLicenses: ").Append(AvailableUccLicenses).Append("\n");
            sb.Append("  AvailableUserLicenses: ").Append(AvailableUserLicenses).Append("\n");
            sb.Append("  AvailableUserLightLicenses: ").Append(AvailableUserLightLicenses).Append("\n");
            sb.Append("  LicensedLightUsers: ").Append(LicensedLightUsers).Append("\n");
            sb.Append("  LicensedTerminalUsers: ").Append(LicensedTerminalUsers).Append("\n");
            sb.Append("  LicensedUccUsers: ").Append(LicensedUccUsers).Append("\n");
            sb.Append("  LicensedUsers: ").Append(LicensedUsers).Append("\n");
            // Uses the update option's own ToString, which produces whatever text that type
            // defines. When the option is null, the line after the colon is blank, as it is for
            // the counts.
            sb.Append("  UpdateOption: ").Append(UpdateOption).Append("\n");
            sb.Append("}\n");
            // The result ends with "}\n", so joining several dumps keeps each closing brace on its
            // own line.
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Serializes with Json.NET in indented form. Keys come from the DataMember names, for
            // example "availableTerminalLicenses" rather than the property name.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as-cast yields null when input is null or is not a LicenseInformationRest. The
            // typed overload then returns false in both cases.
            return this.Equals(input as LicenseInformationRest);
        }

        /// <summary>
        /// Returns true if LicenseInformationRest instances are equal
        /// </summary>
        /// <param name="input">Instance of LicenseInformationRest to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(LicenseInformationRest input)
        {
            // A null argument is never equal, even when every property of this instance is itself
            // null.
            if (input == null)
                return false;

            // For the int? properties, == is lifted equality. Both null compares true, 5 and 5
            // compare true, and null against 5 compares false. For UpdateOption, the second clause
            // lets two distinct objects count as equal when UpdateOption.Equals says so. All nine
            // properties must match, and the && chain stops at the first mismatch.
            return 
                (
                    this.AvailableTerminalLicenses == input.AvailableTerminalLicenses ||
                    (this.AvailableTerminalLicenses != null &&
                    this.AvailableTerminalLicenses.Equals(input.AvailableTerminalLicenses))
                ) && 
                (
                    this.AvailableUccLicenses == input.AvailableUccLicenses ||
                    (this.AvailableUccLicenses != null &&
                    this.AvailableUccLicenses.Equals(input.AvailableUccLicenses))
                ) && 
                (
                    this.AvailableUserLicenses == input.AvailableUserLicenses ||
                    (this.AvailableUserLicenses != null &&
                    this.AvailableUserLicenses.Equals(input.AvailableUserLicenses))
                ) && 
                (
                    this.AvailableUserLightLicenses == input.AvailableUserLightLicenses ||
                    (this.AvailableUserLightLicenses != null &&
                    this.AvailableUserLightLicenses.Equals(input.AvailableUserLightLicenses))
                ) && 
                (
                    this.LicensedLightUsers == input.LicensedLightUsers ||
                    (this.LicensedLightUsers != null &&
                    this.LicensedLightUsers.Equals(input.LicensedLightUsers))
                ) && 
                (
                    this.LicensedTerminalUsers == input.LicensedTerminalUsers ||
                    (this.LicensedTerminalUsers != null &&
                    this.LicensedTerminalUsers.Equals(input.LicensedTerminalUsers))
                ) && 
                (
                    this.LicensedUccUsers == input.LicensedUccUsers ||
                    (this.LicensedUccUsers != null &&
                    this.LicensedUccUsers.Equals(input.LicensedUccUsers))
                ) && 
                (
                    this.LicensedUsers == input.LicensedUsers ||
                    (this.LicensedUsers != null &&
                    this.LicensedUsers.Equals(input.LicensedUsers))
                ) && 
                (
                    this.UpdateOption == input.UpdateOption ||
                    (this.UpdateOption != null &&
                    this.UpdateOption.Equals(input.UpdateOption))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap past int.MaxValue instead of throwing, even
            // in a build that checks overflow by default.
            unchecked // Overflow is fine, just wrap
            {
                // Starts from 41 and, for each non-null property, multiplies by 59 before adding
                // that property's hash. If only AvailableTerminalLicenses is set to 3, whose int
                // hash is 3, the result is 41*59+3 = 2422.
                int hashCode = 41;
                // Null properties are skipped rather than mixed in as zero. An instance with only
                // AvailableUccLicenses set to 3 also hashes to 2422. This collision is allowed,
                // because Equals still tells the two apart.
                if (this.AvailableTerminalLicenses != null)
                    hashCode = hashCode * 59 + this.AvailableTerminalLicenses.GetHashCode();
                if (this.AvailableUccLicenses != null)
                    hashCode = hashCode * 59 + this.AvailableUccLicenses.GetHashCode();
                if (this.AvailableUserLicenses != null)
                    hashCode = hashCode * 59 + this.AvailableUserLicenses.GetHashCode();
                if (this.AvailableUserLightLicenses != null)
                    hashCode = hashCode * 59 + this.AvailableUserLightLicenses.GetHashCode();
                if (this.LicensedLightUsers != null)
                    hashCode = hashCode * 59 + this.LicensedLightUsers.GetHashCode();
                if (this.LicensedTerminalUsers != null)
                    hashCode = hashCode * 59 + this.LicensedTerminalUsers.GetHashCode();
                if (this.LicensedUccUsers != null)
                    hashCode = hashCode * 59 + this.LicensedUccUsers.GetHashCode();
                if (this.LicensedUsers != null)
                    hashCode = hashCode * 59 + this.LicensedUsers.GetHashCode();
                // This line is correct only if UpdateOptionRest hashes consistently with its own
                // Equals. Otherwise, instances that Equals treats as equal could land in different
                // buckets of a hash set or dictionary.
                if (this.UpdateOption != null)
                    hashCode = hashCode * 59 + this.UpdateOption.GetHashCode();
                // The same property values in the same order always give the same hash. Changing
                // any property afterwards changes the hash, so an instance should not be mutated
                // while it is a key in a hash-based collection.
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
            // Returns an empty sequence, so validation always succeeds. All-null instances pass,
            // and counts are not range-checked.
            yield break;
        }
    }
}
