using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Transcription: the transcription session of a call; ready (with a title) once the call has ended
    /// </summary>
    [DataContract]
    public partial class Transcription
    {
        [DataMember(Name="sessionId", EmitDefaultValue=false)]
        public string SessionId { get; set; }

        [DataMember(Name="callId", EmitDefaultValue=false)]
        public string CallId { get; set; }

        /// <summary>Processing or Paused</summary>
        [DataMember(Name="state", EmitDefaultValue=false)]
        public string State { get; set; }

        [DataMember(Name="isReady", EmitDefaultValue=false)]
        public bool IsReady { get; set; }

        [DataMember(Name="title", EmitDefaultValue=false)]
        public string Title { get; set; }
    }

    /// <summary>
    /// TranscriptionTask: a summary task of a transcription
    /// </summary>
    [DataContract]
    public partial class TranscriptionTask
    {
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        [DataMember(Name="description", EmitDefaultValue=false)]
        public string Description { get; set; }

        [DataMember(Name="isCompleted", EmitDefaultValue=false)]
        public bool IsCompleted { get; set; }
    }
}
