// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smackx.disco.packet;
using org.jxmpp.jid;

namespace org.jivesoftware.smackx.disco
{
    public sealed class ServiceDiscoveryManager
    {
        private static readonly XNamespace DiscoInfo = "http://jabber.org/protocol/disco#info";

        private readonly XMPPConnection _connection;

        private ServiceDiscoveryManager(XMPPConnection connection) => _connection = connection;

        public static ServiceDiscoveryManager getInstanceFor(XMPPConnection connection) => connection.GetManager(() => new ServiceDiscoveryManager(connection));

        /// <summary>What the entity tells about itself; an entity that does not exist answers with an error.</summary>
        public DiscoverInfo discoverInfo(Jid entityId)
        {
            var result = _connection.SendIqRequest(new XElement("iq", new XAttribute("type", "get"), new XAttribute("to", entityId.toString()),
                new XElement(DiscoInfo + "query")));
            var info = new DiscoverInfo { Child = result.Elements().FirstOrDefault() };
            info.ReadCommon(result);
            return info;
        }
    }
}
