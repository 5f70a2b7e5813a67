// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack
{
    public class XMPPException : java.lang.Exception
    {
        internal XMPPException(string message) : base(message)
        {
        }

        /// <summary>The other side answered a request with an error.</summary>
        public class XMPPErrorException : XMPPException
        {
            private readonly StanzaError _error;

            internal XMPPErrorException(string from, StanzaError error) : base($"XMPP error reply received from {from}: {error}") => _error = error;

            public StanzaError getStanzaError() => _error;

            internal static XMPPErrorException From(XElement stanza) =>
                new((string)stanza.Attribute("from"), StanzaError.Parse(stanza.Element(stanza.Name.Namespace + "error")));
        }

        /// <summary>The server ended the stream with an error.</summary>
        public class StreamErrorException : XMPPException
        {
            private readonly StreamError _error;

            internal StreamErrorException(StreamError error) : base($"{error} You can read more about the meaning of this stream error at http://xmpp.org/rfcs/rfc6120.html#streams-error-conditions") =>
                _error = error;

            public StreamError getStreamError() => _error;
        }
    }
}
