/*
 * Adapts Smack's ExtensionElement interface for C# subclasses. The namespace is fixed at
 * construction, and getQName pairs it with the subclass's element name. Every toXML overload,
 * including the explicit Element one, returns the subclass's ToXmlString, and both language
 * getters return null.
 */
using java.lang;
using javax.xml.@namespace;
using org.jivesoftware.smack.packet;

namespace CYTEREN.Domain.Models.Chat
{
    public abstract class ExtensionBase : ExtensionElement
    {
        private readonly string _nameSpace;

        protected ExtensionBase(string nameSpace)
        {
            _nameSpace = nameSpace;
        }

        public abstract string getElementName();

        public string getNamespace()
        {
            return _nameSpace;
        }

        public QName getQName()
        {
            var res = new QName(_nameSpace, getElementName());
            return res;
        }

        public CharSequence toXML(XmlEnvironment xe)
        {
            return ToXmlString();
        }

        public CharSequence toXML(string enclosingNamespace)
        {
            return ToXmlString();
        }

        CharSequence Element.toXML()
        {
            return ToXmlString();
        }

        string FullyQualifiedElement.getLanguage() => null;

        string XmlLangElement.getLanguage() => null;

        /// <summary>
        /// Must return the complete element markup, because it is the single source for all toXML
        /// variants.
        /// </summary>
        public abstract string ToXmlString();
    }
}
