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
    }
}
