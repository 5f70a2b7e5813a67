/*
 * Builds an IQ get that retrieves one archived collection from urn:xmpp:archive, identified by the
 * partner in With and the start value in Start. Replies are paged by result set management at up
 * to 20 items each. Like the list request, it takes a new stanza id from
 * ChatService.StanzaIdSource, stamps its local creation time, and logs rendering errors by
 * returning an empty string.
 */
using java.lang;
using NLog;
using org.jivesoftware.smack.packet;
using CYTEREN.Domain.Services.Chat;
using System;
using System.IO;

namespace CYTEREN.Domain.Models.Chat
{
    public sealed class IqCollectionRetrieveRequest : Stanza
    {
        /// <summary>
        /// RSM max: at most 20 items per reply, fewer than the list request's 30.
        /// </summary>
        private const int MaxCollectionsPerStanza = 20;
        private readonly int _nextIndex;

        public IqCollectionRetrieveRequest(string with, string start, int nextIndex)
        {
            setStanzaId(ChatService.StanzaIdSource.getNewStanzaId());
            With = with;
            Start = start;
            _nextIndex = nextIndex;
            Timestamp = DateTime.Now;
        }

        public string With { get; }

        public string Start { get; }

        internal DateTime Timestamp { get; }

        public override string toString()
        {
            string res = string.Empty;
            try
            {
                var xmlSw = new StringWriter();

                xmlSw.WriteLine("<iq type='get' id='" + getStanzaId() + "'>");
                // Both attributes are always written and escaped, and Start is sent exactly as
                // given, with no date formatting.
                xmlSw.WriteLine($"<retrieve xmlns='urn:xmpp:archive' with='{System.Security.SecurityElement.Escape(With)}' start='{System.Security.SecurityElement.Escape(Start)}'>");
                xmlSw.WriteLine($"<set xmlns='http://jabber.org/protocol/rsm'><max>{MaxCollectionsPerStanza}</max>");
                // Index 0 is left out, so the first page needs no index element.
                if (_nextIndex != 0)
                    xmlSw.WriteLine($"<index>{_nextIndex}</index>");
                xmlSw.WriteLine("</set>");
                xmlSw.WriteLine("</retrieve>");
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

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
