using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel;
using CYTEREN.Localization;

namespace IO.Swagger.Model {
    /// <summary>
    /// Login
    /// </summary>
    [DataContract]
    public class Login :  IEquatable<Login>, IValidatableObject
    {
        /// <summary>
        /// Defines LoginType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter)), TypeConverter(typeof(EnumLocalizationConverter))]
        public enum LoginTypeEnum
        {
            /// <summary>
            /// Enum Internal for value: Internal
            /// </summary>
            [EnumLocalization("EnumLoginTypeEnumInternal", typeof(LocalizationResource))]
            [EnumMember(Value = "Internal")]
            Internal = 1,

            /// <summary>
            /// Enum ActiveDirectory for value: ActiveDirectory
            /// </summary>
            [EnumLocalization("EnumLoginTypeEnumActiveDirectory", typeof(LocalizationResource))]
            [EnumMember(Value = "ActiveDirectory")]
            ActiveDirectory = 2
        }

        /// <summary>
        /// Gets or Sets LoginType
        /// </summary>
        [DataMember(Name="loginType", EmitDefaultValue=false)]
        public LoginTypeEnum LoginType { get; set; }
        // This constructor has been added in order to allow implicit
        // deserialization of this object by Json.NET. Without it the
        // object would be deserialized using the serialization constructor,
        // below, which requires some properties to have been initialized.
        // For a clean way of handling this please refer to:
        //      https://github.com/JamesNK/Newtonsoft.Json/issues/758
        // Idea taken from generated client code written in typescript.
        [Newtonsoft.Json.JsonConstructorAttribute]
        protected Login() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Login" /> class.
        /// </summary>
        /// <param name="loginType">loginType.</param>
        /// <param name="nonce">nonce.</param>
        /// <param name="secret">secret.</param>
        public Login(LoginTypeEnum loginType = default(LoginTypeEnum), string nonce = default(string), string secret = default(string))
        {
            // loginType defaults to 0, which matches neither Internal (1) nor ActiveDirectory (2).
            // A caller that omits it gets an unnamed value, and EmitDefaultValue=false then drops
            // that 0 from ToJson output.
            this.LoginType = loginType;
            this.Nonce = nonce;
            this.Secret = secret;
        }
        
        /// <summary>
        /// Gets or Sets Nonce
        /// </summary>
        [DataMember(Name="nonce", EmitDefaultValue=false)]
        public string Nonce { get; set; }

        /// <summary>
        /// Gets or Sets Secret
        /// </summary>
        [DataMember(Name="secret", EmitDefaultValue=false)]
        public string Secret { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Nonce and Secret are written exactly as stored. A null string shows as an empty
            // value after its label.
            StringBuilder sb = new StringBuilder();
            sb.Append("class Login {\n");
            sb.Append("  LoginType: ").Append(LoginType).Append("\n");
            sb.Append("  Nonce: ").Append(Nonce).Append("\n");
            sb.Append("  Secret: ").Append(Secret).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // LoginType is written through StringEnumConverter as its EnumMember text, "Internal"
            // or "ActiveDirectory". A null Nonce or Secret is omitted, and so is a LoginType of 0.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Anything that is not a Login, including null, ends up as null through "as" and
            // yields false.
            return this.Equals(input as Login);
        }

        /// <summary>
        /// Returns true if Login instances are equal
        /// </summary>
        /// <param name="input">Instance of Login to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(Login input)
        {
            if (input == null)
                return false;

            // LoginType is a non-nullable enum, so == alone decides its part by numeric value.
            // Nonce and Secret use string equality, which is ordinal and case-sensitive.
            return 
                (
                    this.LoginType == input.LoginType ||
                    (this.LoginType != null &&
                    this.LoginType.Equals(input.LoginType))
                ) && 
                (
                    this.Nonce == input.Nonce ||
                    (this.Nonce != null &&
                    this.Nonce.Equals(input.Nonce))
                ) && 
                (
                    this.Secret == input.Secret ||
                    (this.Secret != null &&
                    this.Secret.Equals(input.Secret))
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
                // This uses the same seed and multiplier as the other models. Example: LoginType
                // Internal (hash 1) with null Nonce and Secret gives 41 * 59 + 1 = 2420.
                int hashCode = 41;
                // LoginType has no null state, so it is always folded in, unlike the two strings
                // below.
                hashCode = hashCode * 59 + this.LoginType.GetHashCode();
                // A null string is skipped, so a null Nonce and a null Secret leave the hash
                // unchanged at their steps.
                if (this.Nonce != null)
                    hashCode = hashCode * 59 + this.Nonce.GetHashCode();
                if (this.Secret != null)
                    hashCode = hashCode * 59 + this.Secret.GetHashCode();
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
            // Yields no results, so an empty or null Nonce or Secret is not rejected here.
            yield break;
        }
    }
}
