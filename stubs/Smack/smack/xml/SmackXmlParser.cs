// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack.xml
{
    public static class SmackXmlParser
    {
        private static XmlPullParserFactory _factory;

        public static void setXmlPullParserFactory(XmlPullParserFactory factory) => _factory = factory;
    }
}
