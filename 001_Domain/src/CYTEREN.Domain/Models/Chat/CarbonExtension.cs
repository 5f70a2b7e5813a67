/*
 * Models an XMPP message carbon: a copy of a message that was received or sent, wrapped in a
 * Forwarded payload and tagged with its direction. CarbonExtensionProvider reads a <received> or
 * <sent> element from the stream and builds the extension from its direction and its <forwarded>
 * child. ToXmlString writes the same shape back out. GetFrom looks up either element on a message.
 */
using System.IO;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.forward.packet;
using org.jivesoftware.smackx.forward.provider;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Models.Chat;

internal class CarbonExtension : ExtensionBase
{
    private static readonly NLog.Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public enum Direction
    {
        Received,
        Sent
    }

    /// <summary>
    /// Both the received and the sent element use this namespace, and From searches for each of
    /// them under it.
    /// </summary>
    public const string Namespace = "urn:xmpp:carbons:2";

    private readonly Direction _direction;
    private readonly Forwarded _forwarded;

    public CarbonExtension(Direction direction, Forwarded forwarded) : base(Namespace)
    {
        _direction = direction;
        _forwarded = forwarded;
    }

    public Direction GetDirection()
    {
        return _direction;
    }

    public Forwarded GetForwarded()
    {
        return _forwarded;
    }

    /// <summary>
    /// The element name follows from the direction, so any value other than Received produces
    /// "sent".
    /// </summary>
    public override string getElementName()
    {
        return _direction == Direction.Received
            ? "received"
            : "sent";
    }

    /// <summary>
    /// Wraps the forwarded payload's XML in the direction element. If an exception is thrown, it is
    /// logged and an empty string is returned instead.
    /// </summary>
    public override string ToXmlString()
    {
        var xml = string.Empty;
        try
        {
            using var xmlWriter = new StringWriter();
            xmlWriter.Write($"<{getElementName()} xmlns='{getNamespace()}'>{_forwarded.toXML()}</{getElementName()}>");
            xml = xmlWriter.ToString();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        return xml;
    }

    public static CarbonExtension GetFrom(Message msg)
    {
        return From(msg);
    }

    /// <summary>
    /// Looks for received first, so a message that carries both returns the received one. The
    /// result is null if neither is present or if the stored element is not a CarbonExtension.
    /// </summary>
    private static CarbonExtension From(Stanza msg)
    {
        var received = msg.getExtensionElement("received", Namespace) as CarbonExtension;
        var sent = msg.getExtensionElement("sent", Namespace) as CarbonExtension;
        return received ?? sent;
    }
}

internal class CarbonExtensionProvider : org.jivesoftware.smack.provider.ExtensionElementProvider
{
    /// <summary>
    /// The parser starts on the opening tag, and its name picks the direction. Any other name
    /// throws before more input is read.
    /// </summary>
    public override Element parse(org.jivesoftware.smack.xml.XmlPullParser xpp, int b, XmlEnvironment xe)
    {
        var element = xpp.getName();
        CarbonExtension.Direction direction;
        Forwarded forwarded = null;

        switch (element)
        {
            case "received":
                direction = CarbonExtension.Direction.Received;
                break;
            case "sent":
                direction = CarbonExtension.Direction.Sent;
                break;
            default:
                throw new java.lang.Exception("invalid element name, expected 'sent' or 'received'");
        }

        // Reads events until the first end tag whose name matches the opening element. Each
        // <forwarded> start tag is handed to ForwardedProvider, and if there are several, the one
        // parsed last replaces the earlier ones.
        while (true)
        {
            var eventType = xpp.next();

            if (eventType == org.jivesoftware.smack.xml.XmlPullParser.Event.START_ELEMENT &&
                xpp.getName() == "forwarded")
            {
                forwarded = ForwardedProvider.parseForwardedMessage(xpp, xe);
            }
            else
            {
                if (eventType == org.jivesoftware.smack.xml.XmlPullParser.Event.END_ELEMENT &&
                    element == xpp.getName())
                {
                    break;
                }
            }
        }

        // A missing <forwarded> is the only case rejected here.
        if (forwarded == null)
            throw new java.lang.Exception("sent/received must contain exactly one <forwarded> tag");

        return new CarbonExtension(direction, forwarded);
    }
}
