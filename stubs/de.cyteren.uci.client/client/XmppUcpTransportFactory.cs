// Stand-in for the vendor's UCI client library (IKVM-converted Java): the XMPP transport settings of a UciProxy.
namespace de.cyteren.integration.uci.v30.client.transport.xmpp
{
    public class XmppUcpTransportFactory
    {
        /// <param name="applicationName">the resource the session binds to</param>
        /// <param name="host">the PBX host</param>
        /// <param name="port">the PBX XMPP port</param>
        /// <param name="secure">kept for the callers; the stand-in speaks plain TCP on loopback</param>
        public XmppUcpTransportFactory(string applicationName, string host, int port, bool secure)
        {
            ApplicationName = applicationName;
            Host = host;
            Port = port;
        }

        internal string ApplicationName { get; }

        internal string Host { get; }

        internal int Port { get; }
    }
}
