// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Xml.Linq;
using java.lang;

namespace org.jivesoftware.smack.packet
{
    public sealed class Presence : Stanza
    {
        internal Presence()
        {
        }

        internal Presence(XElement element)
        {
            var ns = element.Name.Namespace;
            PresenceType = EnumOrDefault((string)element.Attribute("type"), Type.available);
            PresenceMode = EnumOrDefault<Mode>((string)element.Element(ns + "show"), null);
            Status = (string)element.Element(ns + "status");
            // Any integer priority is taken as given. Smack accepts only -128 through 127 and
            // throws IllegalArgumentException outside that range.
            Priority = (int?)element.Element(ns + "priority") ?? 0;
        }

        internal Type PresenceType { get; set; } = Type.available;

        internal Mode PresenceMode { get; set; }

        internal string Status { get; set; }

        internal int Priority { get; set; }

        public Type getType() => PresenceType;

        /// <summary>The availability; available when none was given.</summary>
        public Mode getMode() => PresenceMode ?? Mode.available;

        public int getPriority() => Priority;

        public string getStatus() => Status;

        public override string getElementName() => "presence";

        public override CharSequence toXML(XmlEnvironment xmlEnvironment) =>
            ToXml(PresenceType == Type.available ? null : PresenceType.name(),
                Status is null ? null : new XElement("status", Status),
                PresenceMode is null || PresenceMode == Mode.available ? null : new XElement("show", PresenceMode.name()),
                Priority == 0 ? null : new XElement("priority", Priority));

        public override string toString() => toXML().toString();

        internal override bool IsField(string elementName) => elementName is "show" or "status" or "priority" || base.IsField(elementName);

        internal Presence Copy() => (Presence)MemberwiseClone();

        /// <summary>
        /// Smack's Presence.Type also has probe. This stub has no such constant.
        /// </summary>
        public sealed class Type : Enum
        {
            public static readonly Type available = new();
            public static readonly Type unavailable = new();
            public static readonly Type subscribe = new();
            public static readonly Type subscribed = new();
            public static readonly Type unsubscribe = new();
            public static readonly Type unsubscribed = new();
            public static readonly Type error = new();

            private Type()
            {
            }
        }

        public sealed class Mode : Enum
        {
            public static readonly Mode chat = new();
            public static readonly Mode available = new();
            public static readonly Mode away = new();
            public static readonly Mode xa = new();
            public static readonly Mode dnd = new();

            private Mode()
            {
            }
        }
    }
}
