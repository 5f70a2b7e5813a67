// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack.xml
{
    /// <summary>Makes the XML parsers Smack reads stanzas with.</summary>
    public interface XmlPullParserFactory
    {
    }
}
