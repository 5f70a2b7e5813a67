/*
 * Builds an IQ get that asks the urn:xmpp:archive service for a page of up to 30 stored
 * collections, using result set management paging. The request can be narrowed by partner and by a
 * UTC time window. Each instance takes a fresh stanza id from ChatService.StanzaIdSource and
 * records its local creation time in Timestamp. toString renders the whole stanza and toXML
 * returns it, while any error during rendering is logged and gives an empty string.
 */
using java.lang;
using NLog;
using org.jivesoftware.smack.packet;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Chat;
using System;
using System.IO;

namespace CYTEREN.Domain.Models.Chat
{
    public sealed class IqCollectionListRequest : Stanza
    {
        /// <summary>
        /// Sent as the RSM max element, capping how many collections one reply may carry.
        /// </summary>
        private const int MaxCollectionsPerStanza = 30;
        private readonly string _with;
        private readonly int _nextIndex;
        private DateTime _startUtc;
        private DateTime _endUtc;

        public IqCollectionListRequest(string with, DateTime startUtc, DateTime endUtc, int nextIndex)
        {
            setStanzaId(ChatService.StanzaIdSource.getNewStanzaId());
            _with = with;
            _startUtc = startUtc;
            _endUtc = endUtc;
            _nextIndex = nextIndex;
            // Uses local time, unlike the UTC window bounds.
            Timestamp = DateTime.Now;
        }

        public DateTime StartUtc => _startUtc;

        internal DateTime Timestamp { get; }

        public override string toString()
        {
            string res = string.Empty;
            try
            {
                var xmlSw = new StringWriter();

                string withClause = string.Empty;
                string startClause = string.Empty;
                string endClause = string.Empty;
                if (!string.IsNullOrEmpty(_with))
                {
                    withClause = " with='" + System.Security.SecurityElement.Escape(_with) + "'";
                }

                // DateTime.MinValue and DateTime.MaxValue act as open bounds: passing them leaves
                // out the start or end attribute.
                if (_startUtc != DateTime.MinValue)
                {
                    // Written with milliseconds and a literal Z. The value is formatted as it
                    // stands, so callers must pass UTC for the Z to be true.
                    string startUtcString = _startUtc.ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffZ");
                    startClause = " start='" + startUtcString + "'";
                }

                if (_endUtc != DateTime.MaxValue)
                {
                    string endUtcString = _endUtc.ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffZ");
                    endClause = " end='" + endUtcString + "'";
                }

                xmlSw.WriteLine("<iq type='get' id='" + getStanzaId() + "'>");
                xmlSw.WriteLine($"<list xmlns='urn:xmpp:archive'{withClause}{startClause}{endClause}>");
                xmlSw.WriteLine($"<set xmlns='http://jabber.org/protocol/rsm'><max>{MaxCollectionsPerStanza}</max>");
                // Index 0, the first page, is left out; with max 30, index 30 asks for items 30 to
                // 59, the second page.
                if (_nextIndex != 0)
                    xmlSw.WriteLine($"<index>{_nextIndex}</index>");
                xmlSw.WriteLine("</set>");
                xmlSw.WriteLine("</list>");
                xmlSw.WriteLine("</iq>");
                res = xmlSw.ToString();
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
            }

            return res;
        }

        public override CharSequence toXML(XmlEnvironment obj0)
        {
            return (string)toString();
        }

        public override string getElementName()
        {
            return "iq";
        }

        #region Logging

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion
    }
}
