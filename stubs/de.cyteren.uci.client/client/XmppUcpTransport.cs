// Stand-in for the vendor's UCI client library (IKVM-converted Java): one XMPP session to the PBX. It logs in with
// SASL PLAIN, binds its resource, sends UCI requests as <iq> and hands the <message> events to the proxy.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using de.cyteren.com.rpc;

namespace de.cyteren.integration.uci.v30.client.transport.xmpp
{
    internal sealed class XmppUcpTransport
    {
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);

        private readonly ConcurrentDictionary<string, TaskCompletionSource<XElement>> _pendingRequests = new();
        private XmppStream _stream;
        private int _lastRequestId;

        /// <summary>An event element (interface, method, JSON arguments) from the PBX.</summary>
        public event Action<XElement> EventReceived;

        /// <summary>The PBX closed the stream or the connection broke.</summary>
        public event Action Closed;

        public void Open(XmppUcpTransportFactory settings, string loginId, string secret)
        {
            try
            {
                var tcpClient = new TcpClient(settings.Host, settings.Port);
                _stream = new XmppStream(tcpClient.GetStream());
                _stream.WriteHeader($"to='{settings.Host}'");
                _stream.ReadHeader();
                _stream.ReadStanza(); // <stream:features>
            }
            catch (Exception ex)
            {
                throw new UcpConnectionFailedException(0, "Not connected to server.", ex);
            }

            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"\0{loginId}\0{secret}"));
            _stream.Write(new XElement(XmppStream.Sasl + "auth", new XAttribute("mechanism", "PLAIN"), credentials));
            if (_stream.ReadStanza()?.Name.LocalName != "success")
            {
                Close();
                throw new UcpConnectionFailedException(401, "SASL authentication PLAIN failed: not-authorized");
            }

            _stream.Write(new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", "bind"),
                new XElement(XmppStream.Bind + "bind", new XElement(XmppStream.Bind + "resource", settings.ApplicationName))));
            _stream.ReadStanza();
            new Thread(ReadStanzas) { IsBackground = true, Name = "UCI transport" }.Start();
        }

        /// <summary>Sends one request and waits for its result; a failure comes back as RpcException.</summary>
        public string Call(string interfaceName, string methodName, string jsonArgs)
        {
            var stream = _stream ?? throw new RpcException(503, "XMPP error while sending XMl-RPC call: service-unavailable(503)");
            var id = "uci" + Interlocked.Increment(ref _lastRequestId);
            var reply = new TaskCompletionSource<XElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingRequests[id] = reply;
            try
            {
                stream.Write(new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", id),
                    new XElement(XmppStream.Uci + "request", new XAttribute("interface", interfaceName), new XAttribute("method", methodName), jsonArgs)));
                if (!reply.Task.Wait(ReplyTimeout))
                {
                    throw new RpcException(0, "No response from XML-RPC server.");
                }
            }
            finally
            {
                _pendingRequests.TryRemove(id, out _);
            }

            var iq = reply.Task.Result;
            if ((string)iq.Attribute("type") == "error")
            {
                var error = iq.Element(iq.Name.Namespace + "error");
                throw new RpcException((int?)error?.Attribute("code") ?? 500, (string)error?.Element(XmppStream.Stanzas + "text") ?? "UCI request failed");
            }

            return (string)iq.Element(XmppStream.Uci + "response");
        }

        public void Close()
        {
            var stream = Interlocked.Exchange(ref _stream, null);
            stream?.Dispose();
        }

        private void ReadStanzas()
        {
            var stream = _stream;
            try
            {
                for (var stanza = stream?.ReadStanza(); stanza != null; stanza = stream.ReadStanza())
                {
                    if (stanza.Name.LocalName == "iq" && _pendingRequests.TryGetValue((string)stanza.Attribute("id") ?? string.Empty, out var reply))
                    {
                        reply.TrySetResult(stanza);
                    }
                    else if (stanza.Element(XmppStream.Uci + "event") is { } uciEvent)
                    {
                        EventReceived?.Invoke(uciEvent);
                    }
                }
            }
            catch (Exception)
            {
                // the connection broke: handled as a closed stream
            }

            if (Interlocked.CompareExchange(ref _stream, null, stream) == stream)
            {
                stream?.Dispose();
                Closed?.Invoke();
            }
        }
    }
}
