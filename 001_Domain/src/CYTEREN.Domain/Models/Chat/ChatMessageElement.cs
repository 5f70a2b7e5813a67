/*
 * Holds one archived chat message and writes it as a <to> element when outbound or a <from>
 * element when inbound. This is the same shape ChatIqProvider reads.
 */
using System;
using System.IO;
using System.Security;

namespace CYTEREN.Domain.Models.Chat;

public class ChatMessageElement
{
    public bool Outbound { get; set; }
    public string Body { get; set; }
    public int Seconds { get; set; }
    public string Jid { get; set; }
    public string MessageId { get; set; }

    public ChatMessageElement(bool outbound, int seconds, string body, string jid, string messageId)
    {
        Outbound = outbound;
        Body = body;
        Seconds = seconds;
        Jid = jid;
        MessageId = messageId;
    }

    public string ToXml()
    {
        var xml = string.Empty;
        try
        {
            using var xmlWriter = new StringWriter();
            var jidAttribute = string.Empty;
            // The jid attribute is left out when Jid is empty. Jid, Body and MessageId pass
            // through SecurityElement.Escape, which replaces XML special characters with entities.
            if (!string.IsNullOrEmpty(Jid)) jidAttribute = $"jid='{SecurityElement.Escape(Jid)}'";
            // For example, Outbound true, Seconds 5 and an empty Jid give "<to secs='5'
            // ><body>…</body><messageid>…</messageid></to>".
            if (Outbound)
                xmlWriter.Write(
                    $"<to secs='{Seconds}' {jidAttribute}><body>{SecurityElement.Escape(Body)}</body><messageid>{SecurityElement.Escape(MessageId)}</messageid></to>");
            else
                xmlWriter.Write(
                    $"<from secs='{Seconds}' {jidAttribute}><body>{SecurityElement.Escape(Body)}</body><messageid>{SecurityElement.Escape(MessageId)}</messageid></from>");
            xml = xmlWriter.ToString();
        }
        catch (Exception)
        {
            // ignored
        }

        return xml;
    }
}
