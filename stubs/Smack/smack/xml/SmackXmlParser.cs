// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.IO;
using System.Xml.Linq;
using org.jivesoftware.smack.xml.stax;

namespace org.jivesoftware.smack.xml
{
    public static class SmackXmlParser
    {
        private static XmlPullParserFactory _factory = new StaxXmlPullParserFactory();

        public static void setXmlPullParserFactory(XmlPullParserFactory factory) => _factory = factory;

        /// <summary>A parser over the element, standing on its start.</summary>
        internal static XmlPullParser ParserAt(XElement element)
        {
            var parser = _factory.newXmlPullParser(new StringReader(element.ToString(SaveOptions.DisableFormatting)));
            parser.next();
            return parser;
        }
    }
}
