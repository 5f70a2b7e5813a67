// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The connection over TCP to the host and port of the configuration, in the PBX stand-in's stream: stream header,
// SASL PLAIN, resource binding, then stanzas, which a reader thread hands on. TLS is not used on loopback.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using org.jivesoftware.smack.roster;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using org.jxmpp.jid.parts;

namespace org.jivesoftware.smack.tcp
{
    public class XMPPTCPConnection : XMPPConnection
    {
        private static readonly XNamespace Streams = "http://etherx.jabber.org/streams";
        private static readonly XNamespace Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        private static readonly XNamespace Bind = "urn:ietf:params:xml:ns:xmpp-bind";

        private readonly XMPPTCPConnectionConfiguration _configuration;
        private readonly object _writeLock = new();
        private TcpClient _client;
        private Stream _stream;
        private XmlReader _reader;
        private bool _onElementEnd;
        private volatile bool _shutdown;

        public XMPPTCPConnection(XMPPTCPConnectionConfiguration configuration) => _configuration = configuration;

        public DomainBareJid getXMPPServiceDomain() => JidCreate.domainBareFrom(_configuration.XmppDomain);

        /// <summary>Opens the stream to the server.</summary>
        public void connect()
        {
            ConnectionListeners.Notify(listener => listener.connecting(this));
            _shutdown = false;
            // The host name is the configured host or else the XMPP domain itself. Smack looks up
            // the domain's DNS SRV records when no host is set.
            _client = new TcpClient(_configuration.Host ?? _configuration.XmppDomain, _configuration.Port);
            _stream = _client.GetStream();
            Send($"<stream:stream xmlns='jabber:client' xmlns:stream='{Streams}' to='{_configuration.XmppDomain}' version='1.0'>");
            _reader = XmlReader.Create(_stream, new XmlReaderSettings { CloseInput = false });
            _reader.MoveToContent();
            _onElementEnd = true;
            ReadElement(); // <stream:features>
            ConnectionListeners.Notify(listener => listener.connected(this));
        }

        /// <summary>Logs in with SASL PLAIN and binds the resource; then the roster is loaded.</summary>
        public void login(string username, string password, Resourcepart resource)
        {
            // SASL PLAIN is always used here, whatever mechanisms the stream features offered.
            // Smack picks the strongest mechanism both sides support, such as SCRAM-SHA-1.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"\0{username}\0{password}"));
            Send(new XElement(Sasl + "auth", new XAttribute("mechanism", "PLAIN"), credentials));
            var answer = ReadElement();
            if (answer?.Name != Sasl + "success")
            {
                throw new XMPPException($"SASLError using PLAIN: {answer?.Elements().FirstOrDefault()?.Name.LocalName ?? "no answer"}");
            }

            Send(new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", "bind"),
                new XElement(Bind + "bind", new XElement(Bind + "resource", (resource?.toString() ?? _configuration.Resource)))));
            if (ReadElement()?.Descendants(Bind + "jid").FirstOrDefault() is null)
            {
                throw new XMPPException("Resource binding failed");
            }

            new Thread(ReadStanzas) { IsBackground = true, Name = "Smack reader" }.Start();
            ConnectionListeners.Notify(listener => listener.authenticated(this, false));
            Roster.getInstanceFor(this).Load();
        }

        /// <summary>Closes the stream and the connection at once.</summary>
        public void instantShutdown()
        {
            _shutdown = true;
            try
            {
                // This stub sends a closing stream tag before dropping the socket. Smack's
                // instantShutdown is an unclean disconnect that sends no closing stream element.
                Send("</stream:stream>");
            }
            catch (Exception)
            {
                // gone already
            }

            _client?.Dispose();
        }

        internal override void Send(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            lock (_writeLock)
            {
                var stream = _stream ?? throw new java.lang.IllegalStateException("Client is not, or no longer, connected.");
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }

        /// <summary>The next top-level element, or null at the end of the stream.</summary>
        private XElement ReadElement()
        {
            if (_onElementEnd)
            {
                _onElementEnd = false;
                _reader.Read();
            }

            if (_reader.MoveToContent() != XmlNodeType.Element)
            {
                return null;
            }

            XElement element;
            using (var subtree = _reader.ReadSubtree())
            {
                element = XElement.Load(subtree);
            }

            // stay on the element's end: reading on would wait for the next one
            _onElementEnd = true;
            return element;
        }

        private void ReadStanzas()
        {
            java.lang.Exception error = null;
            try
            {
                for (var element = ReadElement(); element != null; element = ReadElement())
                {
                    if (element.Name == Streams + "error")
                    {
                        error = new XMPPException.StreamErrorException(packet.StreamError.Parse(element));
                        break;
                    }

                    Process(element);
                }
            }
            catch (Exception ex) when (!_shutdown)
            {
                error = new java.lang.Exception(ex.Message, ex);
            }
            catch (Exception)
            {
                // closed on purpose
            }

            if (!_shutdown)
            {
                error ??= new java.lang.Exception("The server closed the stream");
            }

            lock (_writeLock)
            {
                _stream = null;
            }

            _client.Dispose();
            AbortRequests();
            ConnectionListeners.Notify(listener =>
            {
                if (error is null)
                {
                    listener.connectionClosed();
                }
                else
                {
                    listener.connectionClosedOnError(error);
                }
            });
        }
    }
}
