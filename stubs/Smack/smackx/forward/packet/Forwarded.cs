// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Linq;
using System.Xml.Linq;
using java.lang;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.forward.packet
{
    /// <summary>A forwarded stanza (XEP-0297), as in message carbons.</summary>
    public sealed class Forwarded
    {
        private readonly XElement _element;
        private readonly Stanza _stanza;

        internal Forwarded(XElement element)
        {
            _element = element;
            _stanza = element.Elements().Select(Stanza.Parse).FirstOrDefault(s => s is not null);
        }

        public Stanza getForwardedStanza() => _stanza;

        public CharSequence toXML() => _element.ToString(SaveOptions.DisableFormatting);
    }
}
