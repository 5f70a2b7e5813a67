// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// An extension element for which no provider is registered, kept as it came.
using java.lang;
using javax.xml.@namespace;
using System.Xml.Linq;

namespace org.jivesoftware.smack.packet
{
    internal sealed class XmlExtension : ExtensionElement
    {
        private readonly XElement _element;

        internal XmlExtension(XElement element) => _element = element;

        public string getElementName() => _element.Name.LocalName;

        public string getNamespace() => _element.Name.NamespaceName;

        public QName getQName() => new(getNamespace(), getElementName());

        public string getLanguage() => null;

        public CharSequence toXML() => _element.ToString(SaveOptions.DisableFormatting);

        public CharSequence toXML(XmlEnvironment xmlEnvironment) => toXML();
    }
}
