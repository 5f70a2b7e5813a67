/*
 * Writes an empty <chat> element whose with and start attributes come from the two properties.
 */
using System;
using System.IO;

namespace CYTEREN.Domain.Models.Chat;

public class CollectionListChatElement
{
    public string With { get; set; }
    public string Start { get; set; }

    public CollectionListChatElement(string with, string start)
    {
        With = with;
        Start = start;
    }

    public string ToXml()
    {
        var xml = string.Empty;
        try
        {
            using var xmlWriter = new StringWriter();
            // WriteLine adds a line break after the element, so the returned string ends with a
            // newline.
            xmlWriter.WriteLine($"<chat with='{With}' start='{Start}'/>");
            xml = xmlWriter.ToString();
        }
        catch (Exception)
        {
            // ignored
        }

        return xml;
    }
}
