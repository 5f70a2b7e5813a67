/*
 * Paging set for archive queries. ChatIqProvider fills it from incoming XML, and ToXml writes it
 * as an RSM <set> element.
 */
using System.IO;
using System;

namespace CYTEREN.Domain.Models.Chat;

public class CollectionListSetElement
{
    /// <summary>
    /// The defaults are empty first and last values with count and index 0.
    /// </summary>
    public CollectionListSetElement()
    {
        First = "";
        Last = "";
        Count = 0;
        IndexAt = 0;
    }

    public string First { get; set; }
    public string Last { get; set; }
    public int Count { get; set; }
    public int IndexAt { get; set; }

    /// <summary>
    /// Each child goes on its own line. With the defaults the output contains &lt;first
    /// index='0'&gt;&lt;/first&gt;, &lt;last&gt;&lt;/last&gt; and &lt;count&gt;0&lt;/count&gt;.
    /// </summary>
    public string ToXml()
    {
        var xml = string.Empty;
        try
        {
            using var xmlWriter = new StringWriter();
            xmlWriter.WriteLine("<set xmlns='http://jabber.org/protocol/rsm'>");
            xmlWriter.WriteLine($"<first index='{IndexAt}'>{First}</first>");
            xmlWriter.WriteLine("<last>" + Last + "</last>");
            xmlWriter.WriteLine($"<count>{Count}</count>");
            xmlWriter.WriteLine("</set>");
            xml = xmlWriter.ToString();
        }
        catch (Exception)
        {
            // ignored
        }

        return xml;
    }
}
