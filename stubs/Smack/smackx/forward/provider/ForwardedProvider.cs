// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.xml;
using org.jivesoftware.smack.xml.stax;
using org.jivesoftware.smackx.forward.packet;

namespace org.jivesoftware.smackx.forward.provider
{
    /// <summary>
    /// parseForwardedMessage takes only this stub's StaxXmlPullParser and throws
    /// InvalidCastException for any other parser, unlike Smack, which reads from any XmlPullParser.
    /// </summary>
    public static class ForwardedProvider
    {
        /// <summary>Reads the forwarded element the parser stands on; the parser then stands on its end.</summary>
        public static Forwarded parseForwardedMessage(XmlPullParser parser, XmlEnvironment xmlEnvironment) =>
            new(((StaxXmlPullParser)parser).ReadElement());
    }
}
