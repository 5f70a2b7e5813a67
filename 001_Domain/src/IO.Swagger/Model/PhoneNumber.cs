using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// PhoneNumber
    /// </summary>
    [DataContract]
    public partial class PhoneNumber
    {
        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        [DataMember(Name="number", EmitDefaultValue=false)]
        public string Number { get; set; }

        /// <summary>
        /// True for a number reachable from outside the PBX
        /// </summary>
        [DataMember(Name="isExternal", EmitDefaultValue=false)]
        public bool? IsExternal { get; set; }

        /// <summary>
        /// Gets or Sets NationalPrefix (country code)
        /// </summary>
        [DataMember(Name="nationalPrefix", EmitDefaultValue=false)]
        public string NationalPrefix { get; set; }

        /// <summary>
        /// Gets or Sets LocalPrefix (area code)
        /// </summary>
        [DataMember(Name="localPrefix", EmitDefaultValue=false)]
        public string LocalPrefix { get; set; }
    }
}
