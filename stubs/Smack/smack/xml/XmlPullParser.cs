// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.IO;

namespace org.jivesoftware.smack.xml
{
    /// <summary>Reads XML event by event: next moves on, the other members tell about where the parser stands.</summary>
    public interface XmlPullParser
    {
        Event next();

        /// <summary>From a start element, the text up to its end element, where the parser then stands.</summary>
        string nextText();

        string getName();

        string getText();

        Event getEventType();

        int getAttributeCount();

        string getAttributeName(int index);

        string getAttributeValue(int index);

        string getAttributeValue(string namespaceUri, string attributeName);

        public sealed class Event : java.lang.Enum
        {
            public static readonly Event START_DOCUMENT = new();
            public static readonly Event START_ELEMENT = new();
            public static readonly Event END_ELEMENT = new();
            public static readonly Event TEXT_CHARACTERS = new();
            public static readonly Event END_DOCUMENT = new();

            private Event()
            {
            }
        }
    }

    public interface XmlPullParserFactory
    {
        XmlPullParser newXmlPullParser(TextReader reader);
    }
}
