/*
 * Reads, stores and writes a legacy delay element (x in the jabber:x:delay namespace) that carries
 * a stamp, an optional sender and text. DelayExtensionProvider copies the element's stamp and from
 * attributes and its text into a new DelayExtension. GetDate parses the stamp, and ToXmlString
 * writes the element back out for ExtensionBase's toXML overloads. Errors in parsing or writing
 * are logged and swallowed, so callers get a partly filled extension or an empty string instead of
 * an exception.
 */
using System;
using System.Globalization;
using NLog;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smack.xml;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Models.Chat
{
    public class DelayExtension : ExtensionBase
    {
        public const string Namespace = "jabber:x:delay";

        /// <summary>
        /// Starts empty rather than null, so GetStamp and the escaping in ToXmlString always get a
        /// string.
        /// </summary>
        private string _stamp = "";
        private string? _from;
        private string? _content;

        public DelayExtension()
            : base(Namespace)
        {
        }

        public DelayExtension(string nameSpace)
            : base(nameSpace)
        {
        }

        public void SetStamp(string? stamp)
        {
            // A null stamp keeps the previous value, so _stamp stays non-null.
            if (stamp == null)
            {
                return;
            }
            _stamp = stamp;
        }

        public void SetFrom(string from)
        {
            _from = from;
        }

        public void SetContent(string? content)
        {
            _content = content;
        }

        public string? GetFrom()
        {
            return _from;
        }

        public string? GetContent()
        {
            return _content;
        }

        public string GetStamp()
        {
            return _stamp;
        }

        /// <summary>
        /// Returns DateTime.MinValue whenever the stamp is empty or not in the expected shape, so
        /// callers must treat MinValue as no date.
        /// </summary>
        public DateTime GetDate()
        {
            var dt = DateTime.MinValue;
            try
            {
                // Expects a four-digit year, a two-digit month and day, a literal T, then HH:mm:ss
                // with no zone. AssumeUniversal reads that as UTC, and without AdjustToUniversal
                // the result comes back converted to local time.
                if (DateTime.TryParseExact(_stamp, "yyyyMMddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed))
                {
                    dt = parsed;
                }
                else
                {
                    Logger.Trace($"Could not parse: {_stamp}");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return dt;
        }

        public override string getElementName()
        {
            return "x";
        }

        public override string ToXmlString()
        {
            string res = string.Empty;
            try
            {
                var xmlSw = new System.IO.StringWriter();

                var from = string.Empty;
                // The from attribute is left out entirely when no sender is set.
                if (!string.IsNullOrEmpty(_from))
                {
                    from = "from='" + System.Security.SecurityElement.Escape(_from) + "'";
                }

                // Stamp, sender and text go through SecurityElement.Escape, so quotes, ampersands
                // and angle brackets cannot break the attribute or element markup.
                xmlSw.Write($"<x xmlns='{Namespace}' stamp='{System.Security.SecurityElement.Escape(_stamp)}' {from}>{System.Security.SecurityElement.Escape(_content)}</x>");
                res = xmlSw.ToString();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return res;
        }

        #region Logging

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion
    }

    public class DelayExtensionProvider : ExtensionElementProvider
    {
        /// <summary>
        /// Parse an element from an XML Pull parser.
        /// </summary>
        /// <param name="xpp">XML Pull parser.</param>
        /// <returns>the parsed element.</returns>
        public override Element parse(XmlPullParser xpp, int i, XmlEnvironment xe)
        {
            var extension = new DelayExtension();
            try
            {
                var attributeCount = xpp.getAttributeCount();
                for (int index = 0; index < attributeCount; index++)
                {
                    var att = xpp.getAttributeValue(index);
                    switch (xpp.getAttributeName(index))
                    {
                        case "stamp":
                            extension.SetStamp(att);
                            break;
                        case "from":
                            extension.SetFrom(att);
                            break;
                        default:
                            break;
                    }
                }

                // Starts from the parser's current event and advances until an end tag named x,
                // which is where the parser is left.
                var eventType = xpp.getEventType();
                while (!(eventType == XmlPullParser.Event.END_ELEMENT && xpp.getName() == "x"))
                {
                    if (eventType == XmlPullParser.Event.TEXT_CHARACTERS)
                    {
                        // Each text event replaces the content, so only the last text run seen
                        // before the closing tag is kept.
                        extension.SetContent(xpp.getText());
                    }
                    eventType = xpp.next();
                }
            }
            catch (Exception e)
            {
                // A parse failure is only logged, and the extension is still returned with
                // whatever was read before the error.
                Logger.Error(e);
            }
            return extension;
        }

        #region Logging

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion
    }
}
