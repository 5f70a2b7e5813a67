// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smack.xml.stax
{
    /// <summary>The parser factory over .NET's XML reader (in place of StAX).</summary>
    public class StaxXmlPullParserFactory : XmlPullParserFactory
    {
    }
}
