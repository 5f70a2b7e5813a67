// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Linq;
using System.Xml.Linq;

namespace org.jivesoftware.smack.packet
{
    public sealed class StreamError
    {
        private static readonly XNamespace Namespace = "urn:ietf:params:xml:ns:xmpp-streams";

        private readonly Condition _condition;

        private StreamError(Condition condition) => _condition = condition;

        public Condition getCondition() => _condition;

        public override string ToString() => _condition.XmlName;

        internal static StreamError Parse(XElement error)
        {
            var condition = error.Elements().FirstOrDefault(e => e.Name.Namespace == Namespace && e.Name.LocalName != "text")?.Name.LocalName;
            return new StreamError(Condition.Of(condition));
        }

        /// <summary>
        /// Only conflict and undefined_condition exist here, so any other stream error reads as
        /// undefined_condition. Smack defines all the RFC 6120 stream error conditions.
        /// </summary>
        public sealed class Condition : java.lang.Enum
        {
            public static readonly Condition conflict = new();
            public static readonly Condition undefined_condition = new();

            private Condition()
            {
            }

            internal string XmlName => name().Replace('_', '-');

            internal static Condition Of(string xmlName) => values<Condition>().FirstOrDefault(c => c.XmlName == xmlName) ?? undefined_condition;
        }
    }
}
