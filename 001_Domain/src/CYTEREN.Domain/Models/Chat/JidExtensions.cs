/*
 * Null-aware JID equality: two nulls are equal and one null is not; otherwise a CompareTo result
 * of zero means equal.
 */
using org.jxmpp.jid;

namespace CYTEREN.Domain.Models.Chat
{
    public static class JidExtensions
    {
        public static bool HasEqualValue(this Jid jid, Jid otherJid)
        {
            if (jid == null && otherJid == null)
                return true;
            if (jid == null || otherJid == null)
                return false;
            return jid.CompareTo(otherJid) == 0;
        }
    }
}
