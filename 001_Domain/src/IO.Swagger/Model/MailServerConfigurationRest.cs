using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

using CYTEREN.Localization;
using System.ComponentModel;

namespace IO.Swagger.Model {
    /// <summary>
    /// MailServerConfigurationRest
    /// </summary>
    [DataContract]
    public class MailServerConfigurationRest :  IEquatable<MailServerConfigurationRest>, IValidatableObject
    {
        /// <summary>
        /// Defines ServerType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum ServerTypeEnum
        {
            /// <summary>
            /// Enum INTERNAL for value: INTERNAL
            /// </summary>
            [EnumLocalization("EnumServerTypeEnumINTERNAL", typeof(LocalizationResource))]
            [EnumMember(Value = "INTERNAL")]
            INTERNAL = 1,

            /// <summary>
            /// Enum EXTERNAL for value: EXTERNAL
            /// </summary>
            [EnumLocalization("EnumServerTypeEnumEXTERNAL", typeof(LocalizationResource))]
            [EnumMember(Value = "EXTERNAL")]
            EXTERNAL = 2
        }

        /// <summary>
        /// Gets or Sets ServerType
        /// </summary>
        [DataMember(Name="serverType", EmitDefaultValue=false)]
        public ServerTypeEnum ServerType { get; set; }
        /// <summary>
        /// Defines SmtpSecurity
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum SmtpSecurityEnum
        {
            /// <summary>
            /// Enum NONE for value: NONE
            /// </summary>
            [EnumLocalization("EnumSmtpSecurityEnumNONE", typeof(LocalizationResource))]
            [EnumMember(Value = "NONE")]
            NONE = 1,

            /// <summary>
            /// Enum TLS for value: TLS
            /// </summary>
            [EnumLocalization("EnumSmtpSecurityEnumTLS", typeof(LocalizationResource))]
            [EnumMember(Value = "TLS")]
            TLS = 2,

            /// <summary>
            /// Enum STARTTLS for value: STARTTLS
            /// </summary>
            [EnumLocalization("EnumSmtpSecurityEnumSTARTTLS", typeof(LocalizationResource))]
            [EnumMember(Value = "STARTTLS")]
            STARTTLS = 3
        }

        /// <summary>
        /// Gets or Sets SmtpSecurity
        /// </summary>
        [DataMember(Name="smtpSecurity", EmitDefaultValue=false)]
        public SmtpSecurityEnum? SmtpSecurity { get; set; }
        // This constructor has been added in order to allow implicit
        // deserialization of this object by Json.NET. Without it the
        // object would be deserialized using the serialization constructor,
        // below, which requires some properties to have been initialized.
        // For a clean way of handling this please refer to:
        //      https://github.com/JamesNK/Newtonsoft.Json/issues/758
        // Idea taken from generated client code written in typescript.
        [Newtonsoft.Json.JsonConstructorAttribute]
        protected MailServerConfigurationRest() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="MailServerConfigurationRest" /> class.
        /// </summary>
        /// <param name="htmlEmails">htmlEmails.</param>
        /// <param name="pop3Host">pop3Host.</param>
        /// <param name="senderMailAddress">senderMailAddress (required).</param>
        /// <param name="serverType">serverType (required).</param>
        /// <param name="smtpAfterPop3">smtpAfterPop3.</param>
        /// <param name="smtpAuth">smtpAuth.</param>
        /// <param name="smtpHost">smtpHost.</param>
        /// <param name="smtpPassword">smtpPassword.</param>
        /// <param name="smtpSecurity">smtpSecurity.</param>
        /// <param name="smtpUseTls">smtpUseTls.</param>
        /// <param name="smtpUsername">smtpUsername.</param>
        /// <param name="verifyCertificates">verifyCertificates.</param>
        public MailServerConfigurationRest(bool? htmlEmails = default(bool?), string pop3Host = default(string), string senderMailAddress = default(string), ServerTypeEnum serverType = default(ServerTypeEnum), bool? smtpAfterPop3 = default(bool?), bool? smtpAuth = default(bool?), string smtpHost = default(string), string smtpPassword = default(string), SmtpSecurityEnum? smtpSecurity = default(SmtpSecurityEnum?), bool? smtpUseTls = default(bool?), string smtpUsername = default(string), bool? verifyCertificates = default(bool?))
        {
            // The assignments do not follow the parameter order. Each target is a plain
            // auto-property with no side effects, so their order makes no difference.
            this.HtmlEmails = htmlEmails;
            this.SenderMailAddress = senderMailAddress;
            // serverType defaults to 0, which matches neither INTERNAL (1) nor EXTERNAL (2).
            // Because of EmitDefaultValue=false, a 0 value is left out of ToJson output.
            this.ServerType = serverType;
            this.Pop3Host = pop3Host;
            this.SmtpAfterPop3 = smtpAfterPop3;
            this.SmtpAuth = smtpAuth;
            this.SmtpHost = smtpHost;
            this.SmtpPassword = smtpPassword;
            // SmtpSecurity is nullable, so leaving it out gives null rather than 0. Null is
            // distinct from NONE (1), both in Equals and in JSON, where null is omitted and NONE
            // is written as "NONE".
            this.SmtpSecurity = smtpSecurity;
            // SmtpUseTls is stored independently of SmtpSecurity. This class does not relate the
            // two values to each other.
            this.SmtpUseTls = smtpUseTls;
            this.SmtpUsername = smtpUsername;
            this.VerifyCertificates = verifyCertificates;
        }
        
        /// <summary>
        /// Gets or Sets HtmlEmails
        /// </summary>
        [DataMember(Name="htmlEmails", EmitDefaultValue=false)]
        public bool? HtmlEmails { get; set; }

        /// <summary>
        /// Gets or Sets Pop3Host
        /// </summary>
        [DataMember(Name="pop3Host", EmitDefaultValue=false)]
        public string Pop3Host { get; set; }

        /// <summary>
        /// Gets or Sets SenderMailAddress
        /// </summary>
        [DataMember(Name="senderMailAddress", EmitDefaultValue=false)]
        public string SenderMailAddress { get; set; }

        /// <summary>
        /// Gets or Sets SmtpAfterPop3
        /// </summary>
        [DataMember(Name="smtpAfterPop3", EmitDefaultValue=false)]
        public bool? SmtpAfterPop3 { get; set; }

        /// <summary>
        /// Gets or Sets SmtpAuth
        /// </summary>
        [DataMember(Name="smtpAuth", EmitDefaultValue=false)]
        public bool? SmtpAuth { get; set; }

        /// <summary>
        /// Gets or Sets SmtpHost
        /// </summary>
        [DataMember(Name="smtpHost", EmitDefaultValue=false)]
        public string SmtpHost { get; set; }

        /// <summary>
        /// Gets or Sets SmtpPassword
        /// </summary>
        [DataMember(Name="smtpPassword", EmitDefaultValue=false)]
        public string SmtpPassword { get; set; }


        /// <summary>
        /// Gets or Sets SmtpUseTls
        /// </summary>
        [DataMember(Name="smtpUseTls", EmitDefaultValue=false)]
        public bool? SmtpUseTls { get; set; }

        /// <summary>
        /// Gets or Sets SmtpUsername
        /// </summary>
        [DataMember(Name="smtpUsername", EmitDefaultValue=false)]
        public string SmtpUsername { get; set; }

        /// <summary>
        /// Gets or Sets VerifyCertificates
        /// </summary>
        [DataMember(Name="verifyCertificates", EmitDefaultValue=false)]
        public bool? VerifyCertificates { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Null strings and flags print as empty values after their labels. Enum values print
            // as member names, for example "STARTTLS".
            StringBuilder sb = new StringBuilder();
            sb.Append("class MailServerConfigurationRest {\n");
            sb.Append("  HtmlEmails: ").Append(HtmlEmails).Append("\n");
            sb.Append("  Pop3Host: ").Append(Pop3Host).Append("\n");
            sb.Append("  SenderMailAddress: ").Append(SenderMailAddress).Append("\n");
            sb.Append("  ServerType: ").Append(ServerType).Append("\n");
            sb.Append("  SmtpAfterPop3: ").Append(SmtpAfterPop3).Append("\n");
            sb.Append("  SmtpAuth: ").Append(SmtpAuth).Append("\n");
            sb.Append("  SmtpHost: ").Append(SmtpHost).Append("\n");
            sb.Append("  SmtpPassword: ").Append(SmtpPassword).Append("\n");
            sb.Append("  SmtpSecurity: ").Append(SmtpSecurity).Append("\n");
            sb.Append("  SmtpUseTls: ").Append(SmtpUseTls).Append("\n");
            sb.Append("  SmtpUsername: ").Append(SmtpUsername).Append("\n");
            sb.Append("  VerifyCertificates: ").Append(VerifyCertificates).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Keys follow the DataMember names, for example "smtpAfterPop3". Enums are written as
            // their EnumMember text, such as "INTERNAL" or "STARTTLS". Null members and a
            // ServerType of 0 are omitted.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // An argument that is not a MailServerConfigurationRest, including null, yields false.
            return this.Equals(input as MailServerConfigurationRest);
        }

        /// <summary>
        /// Returns true if MailServerConfigurationRest instances are equal
        /// </summary>
        /// <param name="input">Instance of MailServerConfigurationRest to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(MailServerConfigurationRest input)
        {
            if (input == null)
                return false;

            // bool? and SmtpSecurityEnum? compare with lifted ==, so two nulls are equal and null
            // never equals false or NONE. ServerType is non-nullable and is decided by == alone.
            // Strings compare ordinally and are case-sensitive, so hosts "Mail" and "mail" differ.
            return 
                (
                    this.HtmlEmails == input.HtmlEmails ||
                    (this.HtmlEmails != null &&
                    this.HtmlEmails.Equals(input.HtmlEmails))
                ) && 
                (
                    this.Pop3Host == input.Pop3Host ||
                    (this.Pop3Host != null &&
                    this.Pop3Host.Equals(input.Pop3Host))
                ) && 
                (
                    this.SenderMailAddress == input.SenderMailAddress ||
                    (this.SenderMailAddress != null &&
                    this.SenderMailAddress.Equals(input.SenderMailAddress))
                ) && 
                (
                    this.ServerType == input.ServerType ||
                    (this.ServerType != null &&
                    this.ServerType.Equals(input.ServerType))
                ) && 
                (
                    this.SmtpAfterPop3 == input.SmtpAfterPop3 ||
                    (this.SmtpAfterPop3 != null &&
                    this.SmtpAfterPop3.Equals(input.SmtpAfterPop3))
                ) && 
                (
                    this.SmtpAuth == input.SmtpAuth ||
                    (this.SmtpAuth != null &&
                    this.SmtpAuth.Equals(input.SmtpAuth))
                ) && 
                (
                    this.SmtpHost == input.SmtpHost ||
                    (this.SmtpHost != null &&
                    this.SmtpHost.Equals(input.SmtpHost))
                ) && 
                (
                    this.SmtpPassword == input.SmtpPassword ||
                    (this.SmtpPassword != null &&
                    this.SmtpPassword.Equals(input.SmtpPassword))
                ) && 
                (
                    this.SmtpSecurity == input.SmtpSecurity ||
                    (this.SmtpSecurity != null &&
                    this.SmtpSecurity.Equals(input.SmtpSecurity))
                ) && 
                (
                    this.SmtpUseTls == input.SmtpUseTls ||
                    (this.SmtpUseTls != null &&
                    this.SmtpUseTls.Equals(input.SmtpUseTls))
                ) && 
                (
                    this.SmtpUsername == input.SmtpUsername ||
                    (this.SmtpUsername != null &&
                    this.SmtpUsername.Equals(input.SmtpUsername))
                ) && 
                (
                    this.VerifyCertificates == input.VerifyCertificates ||
                    (this.VerifyCertificates != null &&
                    this.VerifyCertificates.Equals(input.VerifyCertificates))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication by 59 wrap instead of throwing under a
            // checked build.
            unchecked // Overflow is fine, just wrap
            {
                // Each folded-in field contributes hash * 59 + fieldHash, starting from 41.
                int hashCode = 41;
                if (this.HtmlEmails != null)
                    hashCode = hashCode * 59 + this.HtmlEmails.GetHashCode();
                if (this.Pop3Host != null)
                    hashCode = hashCode * 59 + this.Pop3Host.GetHashCode();
                if (this.SenderMailAddress != null)
                    hashCode = hashCode * 59 + this.SenderMailAddress.GetHashCode();
                // ServerType is a non-nullable enum, so this test always passes and it is always
                // folded in.
                if (this.ServerType != null)
                    hashCode = hashCode * 59 + this.ServerType.GetHashCode();
                if (this.SmtpAfterPop3 != null)
                    hashCode = hashCode * 59 + this.SmtpAfterPop3.GetHashCode();
                if (this.SmtpAuth != null)
                    hashCode = hashCode * 59 + this.SmtpAuth.GetHashCode();
                if (this.SmtpHost != null)
                    hashCode = hashCode * 59 + this.SmtpHost.GetHashCode();
                if (this.SmtpPassword != null)
                    hashCode = hashCode * 59 + this.SmtpPassword.GetHashCode();
                // SmtpSecurity is folded in even when null, because a null Nullable<T> returns 0
                // from GetHashCode. Unlike the skipped-null fields around it, a null here still
                // multiplies the running hash by 59. Example: with only ServerType = EXTERNAL
                // (hash 2) set, the result is 41 * 59 + 2 = 2421, then 2421 * 59 + 0 = 142839.
                hashCode = hashCode * 59 + this.SmtpSecurity.GetHashCode();
                if (this.SmtpUseTls != null)
                    hashCode = hashCode * 59 + this.SmtpUseTls.GetHashCode();
                if (this.SmtpUsername != null)
                    hashCode = hashCode * 59 + this.SmtpUsername.GetHashCode();
                if (this.VerifyCertificates != null)
                    hashCode = hashCode * 59 + this.VerifyCertificates.GetHashCode();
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
            // Yields no results. Host and address formats are not checked here, and no combination
            // of the security flags is rejected.
            yield break;
        }
    }
}
