using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// PhoneNumberAssignment: a phone number assigned to a user for a call service
    /// </summary>
    [DataContract]
    public partial class PhoneNumberAssignment
    {
        /// <summary>
        /// Links to the &#39;/phonenumbers&#39;
        /// </summary>
        [DataMember(Name="phoneNumberId", EmitDefaultValue=false)]
        public int? PhoneNumberId { get; set; }

        /// <summary>
        /// The call service the number is assigned for (1: display number)
        /// </summary>
        [DataMember(Name="serviceId", EmitDefaultValue=false)]
        public int? ServiceId { get; set; }
    }
}
