using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// ManagedConference
    /// </summary>
    [DataContract]
    public partial class ManagedConference
    {
        /// <summary>
        /// Defines Occurrence
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum OccurrenceEnum
        {
            /// <summary>
            /// Enum Once for value: ONCE
            /// </summary>
            [EnumMember(Value = "ONCE")]
            Once = 1,

            /// <summary>
            /// Enum Everyday for value: EVERYDAY
            /// </summary>
            [EnumMember(Value = "EVERYDAY")]
            Everyday = 2,

            /// <summary>
            /// Enum EveryWeek for value: EVERY_WEEK
            /// </summary>
            [EnumMember(Value = "EVERY_WEEK")]
            EveryWeek = 3,

            /// <summary>
            /// Enum EveryMonth for value: EVERY_MONTH
            /// </summary>
            [EnumMember(Value = "EVERY_MONTH")]
            EveryMonth = 4
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedConference" /> class for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        protected ManagedConference() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedConference" /> class.
        /// </summary>
        public ManagedConference(int? ConferenceId = default, string Name = default, OccurrenceEnum? Occurrence = default, long? StartTime = default, List<ManagedConferenceParticipant> Participants = default)
        {
            this.ConferenceId = ConferenceId;
            this.Name = Name;
            this.Occurrence = Occurrence;
            this.StartTime = StartTime;
            this.Participants = Participants;
        }

        /// <summary>
        /// Gets or Sets ConferenceId
        /// </summary>
        [DataMember(Name="conferenceId", EmitDefaultValue=false)]
        public int? ConferenceId { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Occurrence
        /// </summary>
        [DataMember(Name="occurrence", EmitDefaultValue=false)]
        public OccurrenceEnum? Occurrence { get; set; }

        /// <summary>
        /// Start time in milliseconds since 1970-01-01 UTC
        /// </summary>
        [DataMember(Name="startTime", EmitDefaultValue=false)]
        public long? StartTime { get; set; }

        /// <summary>
        /// Gets or Sets Participants
        /// </summary>
        [DataMember(Name="participants", EmitDefaultValue=false)]
        public List<ManagedConferenceParticipant> Participants { get; set; }

        /// <summary>
        /// The body of the invitation mail
        /// </summary>
        [DataMember(Name="eMailBody", EmitDefaultValue=false)]
        public string EMailBody { get; set; }
    }
}
