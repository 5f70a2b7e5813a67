using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// ManagedConferenceParticipant
    /// </summary>
    [DataContract]
    public partial class ManagedConferenceParticipant
    {
        /// <summary>
        /// Gets or Sets UserId
        /// </summary>
        [DataMember(Name="userId", EmitDefaultValue=false)]
        public int? UserId { get; set; }

        /// <summary>
        /// Gets or Sets IsModerator
        /// </summary>
        [DataMember(Name="isModerator", EmitDefaultValue=false)]
        public bool? IsModerator { get; set; }

        /// <summary>
        /// Gets or Sets PhoneNumber
        /// </summary>
        [DataMember(Name="phoneNumber", EmitDefaultValue=false)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or Sets EmailAddress
        /// </summary>
        [DataMember(Name="emailAddress", EmitDefaultValue=false)]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or Sets CallOnStart
        /// </summary>
        [DataMember(Name="callOnStart", EmitDefaultValue=false)]
        public bool? CallOnStart { get; set; }
    }
}
