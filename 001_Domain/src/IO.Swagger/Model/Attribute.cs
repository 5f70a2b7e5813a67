using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Attribute: one value of a contact
    /// </summary>
    [DataContract]
    public partial class Attribute
    {
        /// <summary>
        /// Defines DisplayKey: what the value means
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DisplayKeyEnum
        {
            /// <summary>
            /// Enum SALUTATION for value: SALUTATION
            /// </summary>
            [EnumMember(Value = "SALUTATION")]
            SALUTATION = 1,

            /// <summary>
            /// Enum TITLE for value: TITLE
            /// </summary>
            [EnumMember(Value = "TITLE")]
            TITLE = 2,

            /// <summary>
            /// Enum NAME for value: NAME
            /// </summary>
            [EnumMember(Value = "NAME")]
            NAME = 3,

            /// <summary>
            /// Enum SURNAME for value: SURNAME
            /// </summary>
            [EnumMember(Value = "SURNAME")]
            SURNAME = 4,

            /// <summary>
            /// Enum COMPANY for value: COMPANY
            /// </summary>
            [EnumMember(Value = "COMPANY")]
            COMPANY = 5,

            /// <summary>
            /// Enum JOBTITLE for value: JOB_TITLE
            /// </summary>
            [EnumMember(Value = "JOB_TITLE")]
            JOBTITLE = 6,

            /// <summary>
            /// Enum PHONENUMBER for value: PHONE_NUMBER
            /// </summary>
            [EnumMember(Value = "PHONE_NUMBER")]
            PHONENUMBER = 7,

            /// <summary>
            /// Enum OFFICEPHONENUMBER for value: OFFICE_PHONE_NUMBER
            /// </summary>
            [EnumMember(Value = "OFFICE_PHONE_NUMBER")]
            OFFICEPHONENUMBER = 8,

            /// <summary>
            /// Enum PRIVATEPHONENUMBER for value: PRIVATE_PHONE_NUMBER
            /// </summary>
            [EnumMember(Value = "PRIVATE_PHONE_NUMBER")]
            PRIVATEPHONENUMBER = 9,

            /// <summary>
            /// Enum MOBILEPHONENUMBER for value: MOBILE_PHONE_NUMBER
            /// </summary>
            [EnumMember(Value = "MOBILE_PHONE_NUMBER")]
            MOBILEPHONENUMBER = 10,

            /// <summary>
            /// Enum FAXNUMBER for value: FAX_NUMBER
            /// </summary>
            [EnumMember(Value = "FAX_NUMBER")]
            FAXNUMBER = 11,

            /// <summary>
            /// Enum EMAIL for value: EMAIL
            /// </summary>
            [EnumMember(Value = "EMAIL")]
            EMAIL = 12,

            /// <summary>
            /// Enum MESSENGER for value: MESSENGER
            /// </summary>
            [EnumMember(Value = "MESSENGER")]
            MESSENGER = 13,

            /// <summary>
            /// Enum BIRTHDAY for value: BIRTHDAY
            /// </summary>
            [EnumMember(Value = "BIRTHDAY")]
            BIRTHDAY = 14,

            /// <summary>
            /// Enum NOTE for value: NOTE
            /// </summary>
            [EnumMember(Value = "NOTE")]
            NOTE = 15
        }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets DisplayKey
        /// </summary>
        [DataMember(Name="displayKey", EmitDefaultValue=false)]
        public DisplayKeyEnum DisplayKey { get; set; }

        /// <summary>
        /// The display name in the language of the request
        /// </summary>
        [DataMember(Name="i18nDisplayName", EmitDefaultValue=false)]
        public string I18nDisplayName { get; set; }

        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        [DataMember(Name="value", EmitDefaultValue=false)]
        public string Value { get; set; }

        /// <summary>
        /// Gets or Sets AdditionalValues
        /// </summary>
        [DataMember(Name="additionalValues", EmitDefaultValue=false)]
        public Dictionary<string, string> AdditionalValues { get; set; }
    }
}
