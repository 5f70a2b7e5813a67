using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// AuthToken: the session token that a successful login returns
    /// </summary>
    [DataContract]
    public partial class AuthToken
    {
        /// <summary>
        /// Gets or Sets Token
        /// </summary>
        [DataMember(Name="token", EmitDefaultValue=false)]
        public string Token { get; set; }
    }
}
