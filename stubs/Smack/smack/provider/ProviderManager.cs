// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The providers that parse IQ child elements and extension elements, by element name and namespace, for every connection.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.xml;

namespace org.jivesoftware.smack.provider
{
    public static class ProviderManager
    {
        private static readonly ConcurrentDictionary<XName, IQProvider> IqProviders = new();
        private static readonly ConcurrentDictionary<XName, ExtensionElementProvider> ExtensionProviders = new();

        public static void addIQProvider(string elementName, string @namespace, IQProvider provider) =>
            IqProviders[XNamespace.Get(@namespace) + elementName] = provider;

        public static void addExtensionProvider(string elementName, string @namespace, ExtensionElementProvider provider) =>
            ExtensionProviders[XNamespace.Get(@namespace) + elementName] = provider;

        internal static IQProvider GetIQProvider(XName name) => IqProviders.GetValueOrDefault(name);

        internal static ExtensionElementProvider GetExtensionProvider(XName name) => ExtensionProviders.GetValueOrDefault(name);
    }

    /// <summary>Parses an IQ from its child element; the parser stands on the child's start.</summary>
    public abstract class IQProvider
    {
        public abstract IQ parse(XmlPullParser parser, int initialDepth, XmlEnvironment xmlEnvironment);
    }

    /// <summary>Parses an extension element; the parser stands on its start and is to be left on its end.</summary>
    public abstract class ExtensionElementProvider
    {
        public abstract Element parse(XmlPullParser parser, int initialDepth, XmlEnvironment xmlEnvironment);
    }
}
