// Stand-in for the vendor's UCI client library (IKVM-converted Java): the XML stanza stream that the client and the
// PBX stand-in share. One stream per TCP connection: an opening <stream:stream> header, then whole top-level elements.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace de.cyteren.integration.uci.v30.client.transport.xmpp
{
    internal sealed class XmppStream : IDisposable
    {
        public static readonly XNamespace Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        public static readonly XNamespace Bind = "urn:ietf:params:xml:ns:xmpp-bind";
        public static readonly XNamespace Streams = "http://etherx.jabber.org/streams";
        public static readonly XNamespace Stanzas = "urn:ietf:params:xml:ns:xmpp-stanzas";
        public static readonly XNamespace Uci = "urn:cyteren:uci:v30";

        private readonly Stream _stream;
        private readonly object _writeLock = new();
        private XmlReader _reader;
        private bool _atLastElement;

        public XmppStream(Stream stream) => _stream = stream;

        /// <summary>Writes the opening header; from the server with an id, from the client with the host it calls.</summary>
        public void WriteHeader(string attributes) =>
            WriteRaw($"<stream:stream xmlns='jabber:client' xmlns:stream='{Streams}' version='1.0' {attributes}>");

        /// <summary>Reads up to and including the peer's opening header.</summary>
        public XElement ReadHeader()
        {
            _reader = XmlReader.Create(_stream, new XmlReaderSettings { IgnoreWhitespace = true, CloseInput = false });
            _reader.MoveToContent();
            var header = new XElement(XName.Get(_reader.LocalName, _reader.NamespaceURI));
            if (_reader.MoveToFirstAttribute())
            {
                do
                {
                    header.SetAttributeValue(_reader.LocalName, _reader.Value);
                }
                while (_reader.MoveToNextAttribute());
            }

            _reader.MoveToElement();
            _atLastElement = true;
            return header;
        }

        /// <summary>The next top-level element, or null when the peer closed the stream.</summary>
        public XElement ReadStanza()
        {
            if (_atLastElement)
            {
                _atLastElement = false;
                _reader.Read();
            }

            while (!_reader.EOF && _reader.NodeType != XmlNodeType.Element)
            {
                if (_reader.NodeType == XmlNodeType.EndElement)
                {
                    return null;
                }

                _reader.Read();
            }

            if (_reader.EOF)
            {
                return null;
            }

            XElement stanza;
            using (var subtree = _reader.ReadSubtree())
            {
                stanza = XElement.Load(subtree);
            }

            // stay on the stanza's end: reading on would wait for the next one
            _atLastElement = true;
            return stanza;
        }

        public void Write(XElement stanza) => WriteRaw(stanza.ToString(SaveOptions.DisableFormatting));

        public void WriteRaw(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            lock (_writeLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        public void Dispose()
        {
            try
            {
                WriteRaw("</stream:stream>");
            }
            catch (Exception)
            {
                // the peer is gone already
            }

            _stream.Dispose();
        }
    }
}
