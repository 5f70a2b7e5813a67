/*
 * Chat participant holding a bare JID, exposed as a string, and a display name.
 */
using org.jxmpp.jid;

namespace CYTEREN.Domain.Services.Chat.Models;

public class ChatParticipant
{
    internal ChatParticipant(BareJid bareJid, string displayName)
    {
        BareJid = bareJid;
        DisplayName = displayName;
    }

    public string JabberId => BareJid.toString();

    private BareJid BareJid { get; set; }

    public string DisplayName { get; private set; }
}
