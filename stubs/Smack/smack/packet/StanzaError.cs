// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Linq;
using System.Xml.Linq;

namespace org.jivesoftware.smack.packet
{
    public sealed class StanzaError
    {
        internal static readonly XNamespace Namespace = "urn:ietf:params:xml:ns:xmpp-stanzas";

        private readonly Condition _condition;
        private readonly string _text;

        private StanzaError(Condition condition, string text)
        {
            _condition = condition;
            _text = text;
        }

        public Condition getCondition() => _condition;

        public override string ToString() => _condition.XmlName + (string.IsNullOrEmpty(_text) ? string.Empty : " - " + _text);

        internal static StanzaError Parse(XElement error)
        {
            var condition = error?.Elements().FirstOrDefault(e => e.Name.Namespace == Namespace && e.Name.LocalName != "text");
            return new StanzaError(Condition.Of(condition?.Name.LocalName), (string)error?.Element(Namespace + "text"));
        }

        /// <summary>An error element of type cancel with the given condition.</summary>
        internal static XElement Create(Condition condition) =>
            new("error", new XAttribute("type", "cancel"), new XElement(Namespace + condition.XmlName));

        /// <summary>
        /// Only these four conditions exist here, and Of turns any other condition name in the XML
        /// into undefined_condition. Smack's Condition defines every stanza error condition of RFC
        /// 6120.
        /// </summary>
        public sealed class Condition : java.lang.Enum
        {
            public static readonly Condition item_not_found = new();
            public static readonly Condition not_acceptable = new();
            public static readonly Condition service_unavailable = new();
            public static readonly Condition undefined_condition = new();

            private Condition()
            {
            }

            internal string XmlName => name().Replace('_', '-');

            internal static Condition Of(string xmlName) => values<Condition>().FirstOrDefault(c => c.XmlName == xmlName) ?? undefined_condition;
        }
    }
}
