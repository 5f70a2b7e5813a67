// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// An info/query stanza. The answers that have a registered IQ provider are parsed by it; the others stay unparsed.
using System.Linq;
using System.Xml.Linq;
using java.lang;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smack.xml;

namespace org.jivesoftware.smack.packet
{
    public abstract class IQ : Stanza
    {
        /// <summary>get, set, result or error</summary>
        internal string IqType { get; set; } = "get";

        /// <summary>The child element as XML, where it is kept as such.</summary>
        internal XElement Child { get; set; }

        public override string getElementName() => "iq";

        public override CharSequence toXML(XmlEnvironment xmlEnvironment) => ToXml(IqType, Child);

        public override string toString() => toXML().toString();

        internal override bool IsField(string elementName) => true;

        internal static IQ ParseIq(XElement element)
        {
            var child = element.Elements().FirstOrDefault(e => e.Name.LocalName != "error");
            var provider = child is null ? null : ProviderManager.GetIQProvider(child.Name);
            var iq = provider?.parse(SmackXmlParser.ParserAt(child), 0, null) ?? new UnparsedIQ(child);
            iq.IqType = (string)element.Attribute("type");
            return iq;
        }
    }

    public class UnparsedIQ : IQ
    {
        public UnparsedIQ(string element, string @namespace, CharSequence content) =>
            Child = string.IsNullOrEmpty(content?.toString()) ? new XElement(XNamespace.Get(@namespace) + element) : XElement.Parse(content.toString());

        internal UnparsedIQ(XElement child) => Child = child;
    }
}
