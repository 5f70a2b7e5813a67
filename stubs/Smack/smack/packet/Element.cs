// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The XML elements of a stanza: the extension elements that providers parse and that serialize with toXML.
using java.lang;
using javax.xml.@namespace;

namespace org.jivesoftware.smack.packet
{
    public interface Element
    {
        CharSequence toXML();

        CharSequence toXML(XmlEnvironment xmlEnvironment);
    }

    public interface NamedElement : Element
    {
        string getElementName();
    }

    public interface XmlLangElement
    {
        string getLanguage();
    }

    public interface FullyQualifiedElement : NamedElement, XmlLangElement
    {
        string getNamespace();

        QName getQName();

        new string getLanguage();
    }

    public interface ExtensionElement : FullyQualifiedElement
    {
    }

    /// <summary>The namespace and language around an element while it is written; this replacement needs neither.</summary>
    public sealed class XmlEnvironment
    {
        /// <summary>
        /// No instance can exist here; Smack's has a builder.
        /// </summary>
        private XmlEnvironment()
        {
        }
    }
}
