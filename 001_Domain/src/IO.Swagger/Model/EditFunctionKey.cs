/*
 * Holds up to sixteen optional sub-objects, each a separate kind of function-key setting, in one
 * data-contract object that is serialized under camelCase names with null members left out. In
 * practice one member is usually set and the rest stay null, but nothing here enforces that. The
 * constructor, ToString, ToJson, Equals and GetHashCode all go through the sixteen properties in
 * the same fixed order. Equals and GetHashCode pass the work to each member's own Equals and
 * GetHashCode. Validate accepts every instance. The class has no shared state and no call order to
 * respect: the properties have public setters and can be replaced at any time.
 */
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
    /// EditFunctionKey
    /// </summary>
    [DataContract]
    public partial class EditFunctionKey :  IEquatable<EditFunctionKey>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFunctionKey" /> class.
        /// </summary>
        /// <param name="editFunctionKeyBusyLampField">editFunctionKeyBusyLampField.</param>
        /// <param name="editFunctionKeyCallList">editFunctionKeyCallList.</param>
        /// <param name="editFunctionKeyCcbs">editFunctionKeyCcbs.</param>
        /// <param name="editFunctionKeyDnd">editFunctionKeyDnd.</param>
        /// <param name="editFunctionKeyDtmf">editFunctionKeyDtmf.</param>
        /// <param name="editFunctionKeyForwardCall">editFunctionKeyForwardCall.</param>
        /// <param name="editFunctionKeyForwardNumberUnconditional">editFunctionKeyForwardNumberUnconditional.</param>
        /// <param name="editFunctionKeyForwardToTarget">editFunctionKeyForwardToTarget.</param>
        /// <param name="editFunctionKeyGenericUrl">editFunctionKeyGenericUrl.</param>
        /// <param name="editFunctionKeyGroupLogin">editFunctionKeyGroupLogin.</param>
        /// <param name="editFunctionKeyModuleActivation">editFunctionKeyModuleActivation.</param>
        /// <param name="editFunctionKeyParkAndOrbit">editFunctionKeyParkAndOrbit.</param>
        /// <param name="editFunctionKeyPhoneContact">editFunctionKeyPhoneContact.</param>
        /// <param name="editFunctionKeyQuickDial">editFunctionKeyQuickDial.</param>
        /// <param name="editFunctionKeySeperator">editFunctionKeySeperator.</param>
        /// <param name="editFunctionKeySignalNumber">editFunctionKeySignalNumber.</param>
        public EditFunctionKey(EditFunctionKeyBusyLampField editFunctionKeyBusyLampField = default(EditFunctionKeyBusyLampField), EditFunctionKeyCallList editFunctionKeyCallList = default(EditFunctionKeyCallList), EditFunctionKeyCcbs editFunctionKeyCcbs = default(EditFunctionKeyCcbs), EditFunctionKeyDnd editFunctionKeyDnd = default(EditFunctionKeyDnd), EditFunctionKeyDtmf editFunctionKeyDtmf = default(EditFunctionKeyDtmf), EditFunctionKeyForwardCall editFunctionKeyForwardCall = default(EditFunctionKeyForwardCall), EditFunctionKeyForwardNumberUnconditional editFunctionKeyForwardNumberUnconditional = default(EditFunctionKeyForwardNumberUnconditional), EditFunctionKeyForwardToTarget editFunctionKeyForwardToTarget = default(EditFunctionKeyForwardToTarget), EditFunctionKeyGenericUrl editFunctionKeyGenericUrl = default(EditFunctionKeyGenericUrl), EditFunctionKeyGroupLogin editFunctionKeyGroupLogin = default(EditFunctionKeyGroupLogin), EditFunctionKeyModuleActivation editFunctionKeyModuleActivation = default(EditFunctionKeyModuleActivation), EditFunctionKeyParkAndOrbit editFunctionKeyParkAndOrbit = default(EditFunctionKeyParkAndOrbit), EditFunctionKeyPhoneContact editFunctionKeyPhoneContact = default(EditFunctionKeyPhoneContact), EditFunctionKeyQuickDial editFunctionKeyQuickDial = default(EditFunctionKeyQuickDial), EditFunctionKeySeperator editFunctionKeySeperator = default(EditFunctionKeySeperator), EditFunctionKeySignalNumber editFunctionKeySignalNumber = default(EditFunctionKeySignalNumber))
        {
                // Each parameter defaults to null, so a caller can name only the members it needs.
                // For example, new EditFunctionKey(editFunctionKeyCcbs: c) sets one member and
                // leaves fifteen null. The assignments store the references as given, with no null
                // checks and no copying, so later changes to a passed-in object show up through
                // this instance.
                this.EditFunctionKeyBusyLampField = editFunctionKeyBusyLampField;
                // The assignment order matches the property declarations and the order used by
                // ToString, Equals and GetHashCode, which keeps the four easy to compare when a
                // member is added or removed.
                this.EditFunctionKeyCallList = editFunctionKeyCallList;
                this.EditFunctionKeyCcbs = editFunctionKeyCcbs;
                this.EditFunctionKeyDnd = editFunctionKeyDnd;
                this.EditFunctionKeyDtmf = editFunctionKeyDtmf;
                this.EditFunctionKeyForwardCall = editFunctionKeyForwardCall;
                this.EditFunctionKeyForwardNumberUnconditional = editFunctionKeyForwardNumberUnconditional;
                this.EditFunctionKeyForwardToTarget = editFunctionKeyForwardToTarget;
                this.EditFunctionKeyGenericUrl = editFunctionKeyGenericUrl;
                this.EditFunctionKeyGroupLogin = editFunctionKeyGroupLogin;
                this.EditFunctionKeyModuleActivation = editFunctionKeyModuleActivation;
                this.EditFunctionKeyParkAndOrbit = editFunctionKeyParkAndOrbit;
                this.EditFunctionKeyPhoneContact = editFunctionKeyPhoneContact;
                this.EditFunctionKeyQuickDial = editFunctionKeyQuickDial;
                this.EditFunctionKeySeperator = editFunctionKeySeperator;
                // The constructor ends without any check that at least one member, or exactly one,
                // was supplied; an instance with all sixteen members null is valid here.
                this.EditFunctionKeySignalNumber = editFunctionKeySignalNumber;
        }
        
        /// <summary>
        /// Gets or Sets EditFunctionKeyBusyLampField
        /// </summary>
        [DataMember(Name="editFunctionKeyBusyLampField", EmitDefaultValue=false)]
        public EditFunctionKeyBusyLampField EditFunctionKeyBusyLampField { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyCallList
        /// </summary>
        [DataMember(Name="editFunctionKeyCallList", EmitDefaultValue=false)]
        public EditFunctionKeyCallList EditFunctionKeyCallList { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyCcbs
        /// </summary>
        [DataMember(Name="editFunctionKeyCcbs", EmitDefaultValue=false)]
        public EditFunctionKeyCcbs EditFunctionKeyCcbs { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyDnd
        /// </summary>
        [DataMember(Name="editFunctionKeyDnd", EmitDefaultValue=false)]
        public EditFunctionKeyDnd EditFunctionKeyDnd { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyDtmf
        /// </summary>
        [DataMember(Name="editFunctionKeyDtmf", EmitDefaultValue=false)]
        public EditFunctionKeyDtmf EditFunctionKeyDtmf { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyForwardCall
        /// </summary>
        [DataMember(Name="editFunctionKeyForwardCall", EmitDefaultValue=false)]
        public EditFunctionKeyForwardCall EditFunctionKeyForwardCall { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyForwardNumberUnconditional
        /// </summary>
        [DataMember(Name="editFunctionKeyForwardNumberUnconditional", EmitDefaultValue=false)]
        public EditFunctionKeyForwardNumberUnconditional EditFunctionKeyForwardNumberUnconditional { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyForwardToTarget
        /// </summary>
        [DataMember(Name="editFunctionKeyForwardToTarget", EmitDefaultValue=false)]
        public EditFunctionKeyForwardToTarget EditFunctionKeyForwardToTarget { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyGenericUrl
        /// </summary>
        [DataMember(Name="editFunctionKeyGenericUrl", EmitDefaultValue=false)]
        public EditFunctionKeyGenericUrl EditFunctionKeyGenericUrl { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyGroupLogin
        /// </summary>
        [DataMember(Name="editFunctionKeyGroupLogin", EmitDefaultValue=false)]
        public EditFunctionKeyGroupLogin EditFunctionKeyGroupLogin { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyModuleActivation
        /// </summary>
        [DataMember(Name="editFunctionKeyModuleActivation", EmitDefaultValue=false)]
        public EditFunctionKeyModuleActivation EditFunctionKeyModuleActivation { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyParkAndOrbit
        /// </summary>
        [DataMember(Name="editFunctionKeyParkAndOrbit", EmitDefaultValue=false)]
        public EditFunctionKeyParkAndOrbit EditFunctionKeyParkAndOrbit { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyPhoneContact
        /// </summary>
        [DataMember(Name="editFunctionKeyPhoneContact", EmitDefaultValue=false)]
        public EditFunctionKeyPhoneContact EditFunctionKeyPhoneContact { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeyQuickDial
        /// </summary>
        [DataMember(Name="editFunctionKeyQuickDial", EmitDefaultValue=false)]
        public EditFunctionKeyQuickDial EditFunctionKeyQuickDial { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeySeperator
        /// </summary>
        [DataMember(Name="editFunctionKeySeperator", EmitDefaultValue=false)]
        public EditFunctionKeySeperator EditFunctionKeySeperator { get; set; }

        /// <summary>
        /// Gets or Sets EditFunctionKeySignalNumber
        /// </summary>
        [DataMember(Name="editFunctionKeySignalNumber", EmitDefaultValue=false)]
        public EditFunctionKeySignalNumber EditFunctionKeySignalNumber { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Builds a multi-line debug text with one labelled line per member, in declaration
            // order.
            var sb = new StringBuilder();
            sb.Append("class EditFunctionKey {\n");
            // StringBuilder.Append(object) calls the member's ToString, or appends nothing for
            // null, so an unset member prints only its label. A set member that is itself one of
            // these models prints its own multi-line block after the label, with no extra indent.
            // For a Ccbs member with Name "A", this gives "  EditFunctionKeyCcbs: class
            // EditFunctionKeyCcbs {", then "  Name: A", then "}", then an empty line.
            sb.Append("  EditFunctionKeyBusyLampField: ").Append(EditFunctionKeyBusyLampField).Append("\n");
            sb.Append("  EditFunctionKeyCallList: ").Append(EditFunctionKeyCallList).Append("\n");
            sb.Append("  EditFunctionKeyCcbs: ").Append(EditFunctionKeyCcbs).Append("\n");
            sb.Append("  EditFunctionKeyDnd: ").Append(EditFunctionKeyDnd).Append("\n");
            sb.Append("  EditFunctionKeyDtmf: ").Append(EditFunctionKeyDtmf).Append("\n");
            sb.Append("  EditFunctionKeyForwardCall: ").Append(EditFunctionKeyForwardCall).Append("\n");
            sb.Append("  EditFunctionKeyForwardNumberUnconditional: ").Append(EditFunctionKeyForwardNumberUnconditional).Append("\n");
            sb.Append("  EditFunctionKeyForwardToTarget: ").Append(EditFunctionKeyForwardToTarget).Append("\n");
            sb.Append("  EditFunctionKeyGenericUrl: ").Append(EditFunctionKeyGenericUrl).Append("\n");
            sb.Append("  EditFunctionKeyGroupLogin: ").Append(EditFunctionKeyGroupLogin).Append("\n");
            sb.Append("  EditFunctionKeyModuleActivation: ").Append(EditFunctionKeyModuleActivation).Append("\n");
            sb.Append("  EditFunctionKeyParkAndOrbit: ").Append(EditFunctionKeyParkAndOrbit).Append("\n");
            sb.Append("  EditFunctionKeyPhoneContact: ").Append(EditFunctionKeyPhoneContact).Append("\n");
            sb.Append("  EditFunctionKeyQuickDial: ").Append(EditFunctionKeyQuickDial).Append("\n");
            sb.Append("  EditFunctionKeySeperator: ").Append(EditFunctionKeySeperator).Append("\n");
            // Any member added to the class needs its own line here; otherwise it is silently
            // missing from the debug text, while Equals and ToJson still take it into account.
            sb.Append("  EditFunctionKeySignalNumber: ").Append(EditFunctionKeySignalNumber).Append("\n");
            // The closing brace and its trailing newline let the text of one instance be nested
            // inside another's ToString output without the two blocks running together.
            sb.Append("}\n");
            // A new string is built on every call; nothing is cached, so the text always reflects
            // the current property values.
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Newtonsoft.Json honours the DataMember names, so the keys come out as
            // editFunctionKeyBusyLampField and so on. Because every member has
            // EmitDefaultValue=false, null members are left out entirely: an instance with only
            // the Ccbs member set serializes to an indented object with the single key
            // editFunctionKeyCcbs. An instance with no members set gives an empty object.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

       
        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The "as" cast turns both null and an object of any other type into null, and the
            // typed overload then returns false for those cases.
            return this.Equals(input as EditFunctionKey);
        }

        /// <summary>
        /// Returns true if EditFunctionKey instances are equal
        /// </summary>
        /// <param name="input">Instance of EditFunctionKey to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(EditFunctionKey input)
        {
            // A null argument is never equal, even when every member of this instance is null.
            if (input == null)
                return false;

            // Each clause is true when the two references are the same, which includes both being
            // null, or when this side is non-null and its own Equals accepts the other side. If
            // only this side is null, the clause is false. If only the other side is null, the
            // result comes from the member type's Equals(null); for the shown types that is false.
            // The clauses are joined with && in declaration order, so comparison stops at the
            // first member that differs.
            return 
                (
                    this.EditFunctionKeyBusyLampField == input.EditFunctionKeyBusyLampField ||
                    (this.EditFunctionKeyBusyLampField != null &&
                    this.EditFunctionKeyBusyLampField.Equals(input.EditFunctionKeyBusyLampField))
                ) && 
                (
                    this.EditFunctionKeyCallList == input.EditFunctionKeyCallList ||
                    (this.EditFunctionKeyCallList != null &&
                    this.EditFunctionKeyCallList.Equals(input.EditFunctionKeyCallList))
                ) && 
                (
                    this.EditFunctionKeyCcbs == input.EditFunctionKeyCcbs ||
                    (this.EditFunctionKeyCcbs != null &&
                    this.EditFunctionKeyCcbs.Equals(input.EditFunctionKeyCcbs))
                ) && 
                (
                    this.EditFunctionKeyDnd == input.EditFunctionKeyDnd ||
                    (this.EditFunctionKeyDnd != null &&
                    this.EditFunctionKeyDnd.Equals(input.EditFunctionKeyDnd))
                ) && 
                (
                    this.EditFunctionKeyDtmf == input.EditFunctionKeyDtmf ||
                    (this.EditFunctionKeyDtmf != null &&
                    this.EditFunctionKeyDtmf.Equals(input.EditFunctionKeyDtmf))
                ) && 
                (
                    this.EditFunctionKeyForwardCall == input.EditFunctionKeyForwardCall ||
                    (this.EditFunctionKeyForwardCall != null &&
                    this.EditFunctionKeyForwardCall.Equals(input.EditFunctionKeyForwardCall))
                ) && 
                (
                    this.EditFunctionKeyForwardNumberUnconditional == input.EditFunctionKeyForwardNumberUnconditional ||
                    (this.EditFunctionKeyForwardNumberUnconditional != null &&
                    this.EditFunctionKeyForwardNumberUnconditional.Equals(input.EditFunctionKeyForwardNumberUnconditional))
                ) && 
                (
                    this.EditFunctionKeyForwardToTarget == input.EditFunctionKeyForwardToTarget ||
                    (this.EditFunctionKeyForwardToTarget != null &&
                    this.EditFunctionKeyForwardToTarget.Equals(input.EditFunctionKeyForwardToTarget))
                ) && 
                (
                    this.EditFunctionKeyGenericUrl == input.EditFunctionKeyGenericUrl ||
                    (this.EditFunctionKeyGenericUrl != null &&
                    this.EditFunctionKeyGenericUrl.Equals(input.EditFunctionKeyGenericUrl))
                ) && 
                (
                    this.EditFunctionKeyGroupLogin == input.EditFunctionKeyGroupLogin ||
                    (this.EditFunctionKeyGroupLogin != null &&
                    this.EditFunctionKeyGroupLogin.Equals(input.EditFunctionKeyGroupLogin))
                ) && 
                (
                    this.EditFunctionKeyModuleActivation == input.EditFunctionKeyModuleActivation ||
                    (this.EditFunctionKeyModuleActivation != null &&
                    this.EditFunctionKeyModuleActivation.Equals(input.EditFunctionKeyModuleActivation))
                ) && 
                (
                    this.EditFunctionKeyParkAndOrbit == input.EditFunctionKeyParkAndOrbit ||
                    (this.EditFunctionKeyParkAndOrbit != null &&
                    this.EditFunctionKeyParkAndOrbit.Equals(input.EditFunctionKeyParkAndOrbit))
                ) && 
                (
                    this.EditFunctionKeyPhoneContact == input.EditFunctionKeyPhoneContact ||
                    (this.EditFunctionKeyPhoneContact != null &&
                    this.EditFunctionKeyPhoneContact.Equals(input.EditFunctionKeyPhoneContact))
                ) && 
                (
                    this.EditFunctionKeyQuickDial == input.EditFunctionKeyQuickDial ||
                    (this.EditFunctionKeyQuickDial != null &&
                    this.EditFunctionKeyQuickDial.Equals(input.EditFunctionKeyQuickDial))
                ) && 
                (
                    this.EditFunctionKeySeperator == input.EditFunctionKeySeperator ||
                    (this.EditFunctionKeySeperator != null &&
                    this.EditFunctionKeySeperator.Equals(input.EditFunctionKeySeperator))
                ) && 
                (
                    this.EditFunctionKeySignalNumber == input.EditFunctionKeySignalNumber ||
                    (this.EditFunctionKeySignalNumber != null &&
                    this.EditFunctionKeySignalNumber.Equals(input.EditFunctionKeySignalNumber))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Equal instances give equal hashes only if each member type also gives equal hashes
            // for values its own Equals treats as equal. The instance is mutable, so changing a
            // member after it has been used as a hash key changes its hash.
            unchecked // Overflow is fine, just wrap
            {
                // The seed 41 is also the full result when all sixteen members are null.
                int hashCode = 41;
                // Every step multiplies the running value by 59 and adds the member's hash; null
                // members are skipped rather than added as zero. For example, if only
                // EditFunctionKeyCcbs is set and its Name is null, that member hashes to 41 and
                // the result is 41 * 59 + 41 = 2460.
                if (this.EditFunctionKeyBusyLampField != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyBusyLampField.GetHashCode();
                // Because a null member is skipped rather than multiplied in, the factor a member
                // receives depends only on how many non-null members come before it. Two instances
                // that each set one different member to objects with the same hash therefore get
                // the same result.
                if (this.EditFunctionKeyCallList != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyCallList.GetHashCode();
                if (this.EditFunctionKeyCcbs != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyCcbs.GetHashCode();
                if (this.EditFunctionKeyDnd != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyDnd.GetHashCode();
                if (this.EditFunctionKeyDtmf != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyDtmf.GetHashCode();
                if (this.EditFunctionKeyForwardCall != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyForwardCall.GetHashCode();
                // With five non-null members the seed term alone, 41 * 59^5, is about 2.9e10,
                // above int.MaxValue. The unchecked block makes such values wrap, and this holds
                // even in a build that has overflow checking on.
                if (this.EditFunctionKeyForwardNumberUnconditional != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyForwardNumberUnconditional.GetHashCode();
                if (this.EditFunctionKeyForwardToTarget != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyForwardToTarget.GetHashCode();
                if (this.EditFunctionKeyGenericUrl != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyGenericUrl.GetHashCode();
                if (this.EditFunctionKeyGroupLogin != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyGroupLogin.GetHashCode();
                if (this.EditFunctionKeyModuleActivation != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyModuleActivation.GetHashCode();
                if (this.EditFunctionKeyParkAndOrbit != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyParkAndOrbit.GetHashCode();
                if (this.EditFunctionKeyPhoneContact != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyPhoneContact.GetHashCode();
                if (this.EditFunctionKeyQuickDial != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeyQuickDial.GetHashCode();
                if (this.EditFunctionKeySeperator != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeySeperator.GetHashCode();
                // A new member must be added here in the same order it takes in Equals; otherwise
                // instances differing only in that member would still hash alike.
                if (this.EditFunctionKeySignalNumber != null)
                    hashCode = hashCode * 59 + this.EditFunctionKeySignalNumber.GetHashCode();
                // The result depends only on the current member values and is worked out again on
                // each call, not stored.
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
            // An empty iterator, so validation through this interface reports no errors for any
            // combination of members, including all null. This method does not visit the
            // sub-objects, so their own Validate methods are not reached through it.
            yield break;
        }
    }

}
