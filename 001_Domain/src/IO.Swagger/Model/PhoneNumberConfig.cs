using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// PhoneNumberConfig: the phone number settings of a user
    /// </summary>
    [DataContract]
    public partial class PhoneNumberConfig
    {
        /// <summary>
        /// Links to the &#39;/phonenumbers&#39;
        /// </summary>
        [DataMember(Name="primaryExternalNumberId", EmitDefaultValue=false)]
        public int? PrimaryExternalNumberId { get; set; }
    }
}
