// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Xml.Linq;

namespace org.jivesoftware.smackx.muc.packet
{
    /// <summary>The room's information about an occupant or an invitation (namespace muc#user).</summary>
    public static class MUCUser
    {
        internal static readonly XNamespace Namespace = "http://jabber.org/protocol/muc#user";

        public sealed class Invite
        {
            internal Invite()
            {
            }
        }
    }
}
