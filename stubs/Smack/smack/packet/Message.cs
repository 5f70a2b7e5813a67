// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Xml.Linq;
using java.lang;

namespace org.jivesoftware.smack.packet
{
    public sealed class Message : Stanza
    {
        internal Message()
        {
        }

        /// <summary>
        /// Only the first body, subject and thread in the stanza's own namespace are read, with no
        /// language; Smack keeps a body and a subject for each xml:lang.
        /// </summary>
        internal Message(XElement element)
        {
            var ns = element.Name.Namespace;
            MessageType = EnumOrDefault((string)element.Attribute("type"), Type.normal);
            Body = (string)element.Element(ns + "body");
            Subject = (string)element.Element(ns + "subject");
            Thread = (string)element.Element(ns + "thread");
        }

        internal Type MessageType { get; set; } = Type.normal;

        internal string Body { get; set; }

        internal string Subject { get; set; }

        internal string Thread { get; set; }

        public string getBody() => Body;

        public override string getElementName() => "message";

        public override CharSequence toXML(XmlEnvironment xmlEnvironment) =>
            ToXml(MessageType == Type.normal ? null : MessageType.name(), Field("subject", Subject), Field("body", Body), Field("thread", Thread));

        public override string toString() => toXML().toString();

        internal override bool IsField(string elementName) => elementName is "body" or "subject" or "thread" || base.IsField(elementName);

        internal Message Copy() => (Message)MemberwiseClone();

        private static XElement Field(string name, string value) => value is null ? null : new XElement(name, value);

        public sealed class Type : Enum
        {
            public static readonly Type normal = new();
            public static readonly Type chat = new();
            public static readonly Type groupchat = new();
            public static readonly Type headline = new();
            public static readonly Type error = new();

            private Type()
            {
            }
        }
    }
}
