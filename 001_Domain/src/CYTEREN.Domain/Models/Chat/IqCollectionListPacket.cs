/*
 * Result container for a collection list IQ, which ListIqProvider creates as list in
 * urn:xmpp:archive before filling Chats and the Set paging values.
 */
using System.Collections.Generic;
using java.lang;
using org.jivesoftware.smack.packet;

namespace CYTEREN.Domain.Models.Chat
{
    public class IqCollectionListPacket : UnparsedIQ
    {
        public IqCollectionListPacket(string element, string @namespace, CharSequence content) : base(element, @namespace, content)
        {
        }

        public CollectionListSetElement Set { get; } = new CollectionListSetElement();

        public List<CollectionListChatElement> Chats { get; } = new List<CollectionListChatElement>();
    }
}
