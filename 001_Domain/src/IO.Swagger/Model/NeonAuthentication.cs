using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// NeonAuthentication: what the NEON launcher needs to join a meeting
    /// </summary>
    [DataContract]
    public partial class NeonAuthentication
    {
        /// <summary>
        /// The id of the PBX
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or Sets Token
        /// </summary>
        [DataMember(Name="token", EmitDefaultValue=false)]
        public string Token { get; set; }
    }
}
