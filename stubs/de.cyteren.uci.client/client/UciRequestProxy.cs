// Stand-in for the vendor's UCI client library (IKVM-converted Java): implements any request interface by sending
// {interface, method, arguments} to the PBX and returning the typed result.
using System;
using System.Reflection;
using de.cyteren.integration.uci.v30.client.transport.xmpp;

namespace de.cyteren.integration.uci.v30.client
{
    public class UciRequestProxy : DispatchProxy
    {
        private XmppUcpTransport _transport;

        internal static object Create(Type requestsType, XmppUcpTransport transport)
        {
            var proxy = DispatchProxy.Create(requestsType, typeof(UciRequestProxy));
            ((UciRequestProxy)proxy)._transport = transport;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var result = _transport.Call(targetMethod.DeclaringType!.Name, targetMethod.Name, UciJson.WriteArgs(args, targetMethod.GetParameters()));
            return UciJson.Read(result, targetMethod.ReturnType);
        }
    }
}
