// Stand-in for the vendor's UCI client library (IKVM-converted Java): the factory of UciProxy.
using de.cyteren.integration.uci.v30.client.transport.xmpp;

namespace de.cyteren.integration.uci.v30.client
{
    public class UciProxyFactory
    {
        private readonly XmppUcpTransportFactory _transportFactory;

        private UciProxyFactory(XmppUcpTransportFactory transportFactory) => _transportFactory = transportFactory;

        public static UciProxyFactory createWithTransportFactory(XmppUcpTransportFactory transportFactory) => new(transportFactory);

        public UciProxy createUciProxy(string loginId, string secret) => new(_transportFactory, loginId, secret);
    }
}
