/*
 * Parses an archive list reply into an IqCollectionListPacket by pulling events until the closing
 * list element. Each chat start tag adds its with and start attributes as a
 * CollectionListChatElement. The first, last and count tags fill the packet's Set paging values.
 * Parse errors are logged, and the partly filled packet is still returned.
 */
using java.lang;
using NLog;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smack.xml;

namespace CYTEREN.Domain.Models.Chat
{
    public class ListIqProvider : IQProvider
    {
        public override IQ parse(XmlPullParser xpp, int i, XmlEnvironment xe)
        {
            var iqChatPacket = new IqCollectionListPacket("list", "urn:xmpp:archive", string.Empty);
            try
            {
                while (true)
                {
                    // Advances before inspecting, so the first event handled is the one after the
                    // parser's starting position.
                    var eventType = xpp.next();
                    if(eventType == XmlPullParser.Event.START_ELEMENT)
                    {
                        var elementName = xpp.getName();
                        switch (elementName)
                        {
                            case "chat":
                                var with = xpp.getAttributeValue("", "with");
                                var start = xpp.getAttributeValue("", "start");
                                iqChatPacket.Chats.Add(new CollectionListChatElement(with, start));
                                break;
                            case "first":
                                // The index attribute must be read before nextText, which moves
                                // the parser past the start tag where attributes are available.
                                iqChatPacket.Set.IndexAt = ParseInt(xpp.getAttributeValue("", "index"));
                                iqChatPacket.Set.First = xpp.nextText();
                                break;
                            case "last":
                                iqChatPacket.Set.Last = xpp.nextText();
                                break;
                            case "count":
                                iqChatPacket.Set.Count = ParseInt(xpp.nextText());
                                break;
                        }
                    }
                    else if (eventType == XmlPullParser.Event.END_ELEMENT && xpp.getName() == "list")
                        break;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
            }

            return iqChatPacket;
        }

        /// <summary>
        /// Returns 0 for null, empty or non-numeric text, so a missing count and an index of abc
        /// both become 0.
        /// </summary>
        private static int ParseInt(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;
            if (!int.TryParse(str, out var res))
                return 0;
            return res;
        }

        #region Logging

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
