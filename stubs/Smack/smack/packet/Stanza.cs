// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// A stanza (message, presence, iq) with its addresses, error and extension elements. Stanzas from the server are read
// from their XML here; each extension element goes to the provider registered for its name and namespace.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using java.lang;
using org.jivesoftware.smack.packet.id;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smack.xml;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;

namespace org.jivesoftware.smack.packet
{
    public abstract class Stanza
    {
        private readonly List<ExtensionElement> _extensions = new();
        private string _stanzaId = StandardStanzaIdSource.Default.getNewStanzaId();
        private Jid _from;
        private Jid _to;
        private StanzaError _error;

        public string getStanzaId() => _stanzaId;

        public void setStanzaId(string stanzaId) => _stanzaId = stanzaId;

        public Jid getFrom() => _from;

        public void setFrom(Jid from) => _from = from;

        public Jid getTo() => _to;

        public void setTo(Jid to) => _to = to;

        public StanzaError getError() => _error;

        /// <summary>The first extension element of the namespace, or null.</summary>
        public ExtensionElement getExtension(string @namespace) => _extensions.FirstOrDefault(e => e.getNamespace() == @namespace);

        public ExtensionElement getExtensionElement(string elementName, string @namespace) =>
            _extensions.FirstOrDefault(e => e.getElementName() == elementName && e.getNamespace() == @namespace);

        public CharSequence toXML() => toXML((XmlEnvironment)null);

        public abstract CharSequence toXML(XmlEnvironment xmlEnvironment);

        public abstract string getElementName();

        public abstract string toString();

        public override string ToString() => toString();

        /// <summary>The stanza as XML: its addresses and type, the given children and the extension elements.</summary>
        internal string ToXml(string type, params object[] children)
        {
            var element = new XElement(getElementName(), new XAttribute("id", _stanzaId ?? string.Empty),
                _to is null ? null : new XAttribute("to", _to.toString()), _from is null ? null : new XAttribute("from", _from.toString()),
                type is null ? null : new XAttribute("type", type), children);
            element.Add(_extensions.Select(e => XElement.Parse(((Element)e).toXML().toString())));
            return element.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The stanza of the XML from the server, or null for anything else.</summary>
        internal static Stanza Parse(XElement element)
        {
            var stanza = element.Name.LocalName switch
            {
                "message" => new Message(element),
                "presence" => new Presence(element),
                "iq" => IQ.ParseIq(element),
                _ => (Stanza)null,
            };
            stanza?.ReadCommon(element);
            return stanza;
        }

        internal void ReadCommon(XElement element)
        {
            _stanzaId = (string)element.Attribute("id");
            _from = JidOrNull((string)element.Attribute("from"));
            _to = JidOrNull((string)element.Attribute("to"));
            var ns = element.Name.Namespace;
            _error = element.Element(ns + "error") is { } error ? StanzaError.Parse(error) : null;
            foreach (var child in element.Elements().Where(c => c.Name.Namespace != ns || !IsField(c.Name.LocalName)))
            {
                _extensions.Add(ParseExtension(child));
            }
        }

        /// <summary>Whether a child element of the stanza's own namespace is one of its fields, not an extension.</summary>
        internal virtual bool IsField(string elementName) => elementName == "error";

        internal static Jid JidOrNull(string jid) => string.IsNullOrEmpty(jid) ? null : JidCreate.from(jid);

        /// <summary>The constant of that name (XML spelling, with '-'), or the default for none or an unknown one.</summary>
        internal static T EnumOrDefault<T>(string name, T defaultValue) where T : Enum
        {
            try
            {
                return name is null ? defaultValue : (T)Enum.valueOf(typeof(T), name.Replace('-', '_'));
            }
            catch (System.InvalidOperationException)
            {
                return defaultValue;
            }
        }

        private static ExtensionElement ParseExtension(XElement child)
        {
            var provider = ProviderManager.GetExtensionProvider(child.Name);
            return provider?.parse(SmackXmlParser.ParserAt(child), 0, null) as ExtensionElement ?? new XmlExtension(child);
        }
    }
}
