/*
 * Parses an archived chat IQ into an IqChatPacket: the archived messages plus the paging set.
 * Parsing keeps running state. A <from> or <to> element sets the direction, seconds and jid,
 * <body> sets the text, and <messageid> emits a message from the current state. Errors are logged
 * and whatever was gathered up to that point is returned.
 */
using System;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.xml;

namespace CYTEREN.Domain.Models.Chat;

public class ChatIqProvider : org.jivesoftware.smack.provider.IQProvider
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    public override IQ parse(XmlPullParser xpp, int i, XmlEnvironment xe)
    {
        // The packet is created before parsing so that a partial result still comes back if an
        // exception stops the loop.
        var nonzastxml = new IqChatPacket("chat", "urn:xmpp:archive", (java.lang.CharSequence)string.Empty);

        // These values start as outbound with zero seconds and empty strings. They are never
        // reset, so they carry over from one message to the next until a new from, to or body
        // element replaces them.
        var outbound = true;
        var seconds = 0;
        var jid = string.Empty;
        var body = string.Empty;

        try
        {
            while (true)
            {
                var eventType = xpp.next();

                if (eventType == XmlPullParser.Event.START_ELEMENT)
                {
                    var elementName = xpp.getName();

                    switch (elementName)
                    {
                        case "from":
                            outbound = false;
                            seconds = ParseInt(xpp.getAttributeValue("", "secs"));
                            jid = xpp.getAttributeValue("", "jid");
                            break;
                        case "to":
                            outbound = true;
                            seconds = ParseInt(xpp.getAttributeValue("", "secs"));
                            jid = xpp.getAttributeValue("", "jid");
                            break;
                        case "body":
                            // nextText reads the element's text and moves the parser past its end
                            // tag.
                            body = xpp.nextText();
                            break;
                        case "messageid":
                            var messageid = xpp.nextText();
                            // A messageid seen while no body has been read yet adds no message.
                            if (string.IsNullOrEmpty(body)) continue;
                            nonzastxml.Messages.Add(new ChatMessageElement(outbound, seconds, body, jid, messageid));
                            break;
                        case "first":
                            // The index attribute has to be read before nextText, because
                            // attributes are only available while the parser sits on the start
                            // tag.
                            nonzastxml.Set.IndexAt = ParseInt(xpp.getAttributeValue("", "index"));
                            nonzastxml.Set.First = xpp.nextText();
                            break;
                        case "last":
                            nonzastxml.Set.Last = xpp.nextText();
                            break;
                        case "count":
                            nonzastxml.Set.Count = ParseInt(xpp.nextText());
                            break;
                    }
                }
                else if (eventType == XmlPullParser.Event.END_ELEMENT && xpp.getName() == "chat")
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        return nonzastxml;
    }

    /// <summary>
    /// Returns 0 for null, empty, non-numeric or overflowing input. For example, "12" gives 12,
    /// while "abc" and "99999999999" both give 0.
    /// </summary>
    private static int ParseInt(string str)
    {
        if (string.IsNullOrEmpty(str))
            return 0;
        return int.TryParse(str, out int value) ? value : 0;
    }
}
