using System.Net;

namespace CYTEREN.Domain.Models.Various
{
    /// <summary>
    /// A local network address on which the PBX was searched by SIP auto provisioning, and what the PBX answered.
    /// </summary>
    public class AutoProvInfo
    {
        public IPAddress IpAddress { get; }

        public string MacAddress { get; }

        public string HostAddress { get; set; }

        public int UciPort { get; set; }

        public bool ReceivedAutoProvResponse { get; set; }

        public AutoProvInfo(IPAddress ipAddress, string macAddress)
        {
            IpAddress = ipAddress;
            MacAddress = macAddress;
        }
    }
}
