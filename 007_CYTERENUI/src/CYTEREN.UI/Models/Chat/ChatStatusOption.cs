/*
 * Pairs a chat presence state with its image. StatusUtils resolves the image once at construction,
 * and it is not refreshed afterwards.
 */
using System.Windows.Media;
using CYTEREN.Domain.Models.Events;
using CYTEREN.UI.Utils;

namespace CYTEREN.UI.Models.Chat;

public struct ChatStatusOption
{
    public XmppPresenceState XmppPresenceState { get; }

    public ImageSource Image { get; }

    public ChatStatusOption(XmppPresenceState xmppPresenceState)
    {
        XmppPresenceState = xmppPresenceState;
        Image = StatusUtils.GetChatPresenceImage(xmppPresenceState, true);
    }
}
