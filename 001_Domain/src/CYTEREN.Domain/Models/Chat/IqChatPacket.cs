/*
 * Holds parsed data for a chat IQ reply. The base class keeps the element name, namespace and raw
 * content, while the Messages list, the Set paging element and the string fields start empty or
 * null for a parser to fill.
 */
using System.Collections.Generic;
using java.lang;
using org.jivesoftware.smack.packet;

namespace CYTEREN.Domain.Models.Chat
{
    public class IqChatPacket : UnparsedIQ
    {
        public IqChatPacket(string element, string @namespace, CharSequence content) : base(element, @namespace, content)
        {
        }

        public List<ChatMessageElement> Messages { get; } = new List<ChatMessageElement>();

        public CollectionListSetElement Set { get; } = new CollectionListSetElement();

        public string With { get; set; }

        public string Start { get; set; }

        public string Subject { get; set; }

        public string Version { get; set; }

        public string Thread { get; set; }
    }
}
