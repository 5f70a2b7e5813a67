/*
 * Builds an IQ set stanza that turns message carbons on or off. The constructor fixes the choice,
 * and toString writes the iq with the sender, the stanza id and an enable or disable child in the
 * urn:xmpp:carbons:2 namespace. toXML returns that same text, and errors while building are logged
 * and yield an empty string.
 */
using java.lang;
using NLog;
using org.jivesoftware.smack.packet;
using SolvaRia.Utils.Utils;
using System;
using System.IO;

namespace CYTEREN.Domain.Models.Chat
{
    public class IqCarbonRequest : Stanza
    {
        private readonly bool _enable;

        /// <summary>
        /// Picks the child element name from the constructor flag: true gives enable, false gives
        /// disable.
        /// </summary>
        private string InnerElementName => _enable ? "enable" : "disable";

        public IqCarbonRequest(bool enable)
        {
            _enable = enable;
        }

        public override string toString()
        {
            string res = string.Empty;
            try
            {
                var xmlSw = new StringWriter();
                xmlSw.WriteLine("<iq xmlns='jabber:client'");
                // With no sender set, getFrom() is null, Escape returns null, and the attribute is
                // written as an empty from value.
                xmlSw.WriteLine($"from='{System.Security.SecurityElement.Escape(getFrom()?.ToString())}'");
                xmlSw.WriteLine("id='" + getStanzaId() + "'");
                xmlSw.WriteLine("type='set'>");

                xmlSw.WriteLine($"<{InnerElementName} xmlns='urn:xmpp:carbons:2'/>");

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
