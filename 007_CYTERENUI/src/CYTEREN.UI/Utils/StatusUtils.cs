/*
 * Maps presence and telephony states to icons from ImageManager and to localized status text. For
 * telephony, the do-not-disturb flag is checked before the state switch. The two chat image
 * overloads, one for XMPP presence and one for OneHub chat state, group their values the same way:
 * Available and Chat share one icon, and Away and ExtendedAway share another. Unavailable produces
 * an icon or text only when includeUnavailable is true. Any state without a match falls through to
 * an empty image or string.Empty, never null.
 */
using System.Windows.Media;

using CYTEREN.UI.Various;

using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.UI.Utils;

public static class StatusUtils
{
    /// <summary>
    /// Takes a (state, DND) tuple so callers can pass a combined value. For example, (Ringing,
    /// true) returns the DND icon, and (Ringing, false) returns the ringing icon.
    /// </summary>
    public static ImageSource GetTelephonyStateImage((OneHubTelephonyState State, bool IsDoNotDisturbActive) state)
    {
        (var telephonyState, bool isDndActive) = state;

        // Do-not-disturb overrides every telephony state, including Busy and Ringing, because it
        // is tested before the switch.
        if (isDndActive)
        {
            return ImageManager.GetImageSource("phone_dnd.svg", ImageCategory.Calls);
        }

        switch (telephonyState)
        {
            case OneHubTelephonyState.Unavailable:
                return ImageManager.GetImageSource("phone_unavailable.svg", ImageCategory.Calls);

            case OneHubTelephonyState.Available:
                return ImageManager.GetImageSource("phone_available.svg", ImageCategory.Calls);

            case OneHubTelephonyState.Ringing:
                return ImageManager.GetImageSource("phone_ringing.svg", ImageCategory.Calls);

            case OneHubTelephonyState.Busy:
                return ImageManager.GetImageSource("phone_busy.svg", ImageCategory.Calls);

            case OneHubTelephonyState.Break:
                return ImageManager.GetImageSource("phone_queue_pause.svg", ImageCategory.Calls);

            // Unlisted states return the empty image source instead of null, so bindings always
            // receive an image object.
            default:
                return ImageManager.GetEmptyImageSource();
        }
    }
    /// <summary>
    /// Unlike the OneHubChatState overload, includeUnavailable has no default here, so callers must
    /// choose explicitly.
    /// </summary>
    public static ImageSource GetChatPresenceImage(XmppPresenceState xmppPresenceState, bool includeUnavailable)
    {
        switch (xmppPresenceState)
        {
            case XmppPresenceState.Unavailable:
                if (includeUnavailable)
                {
                    return ImageManager.GetImageSource("chat_status_unavailable.svg", ImageCategory.Chat);
                }
                // Leaves the switch for the empty image below, so Unavailable renders nothing
                // unless the caller opted in.
                break;

            case XmppPresenceState.Available:
            case XmppPresenceState.Chat:
                return ImageManager.GetImageSource("chat_status_available.svg", ImageCategory.Chat);

            case XmppPresenceState.Away:
            case XmppPresenceState.ExtendedAway:
                return ImageManager.GetImageSource("chat_status_away.svg", ImageCategory.Chat);

            case XmppPresenceState.Dnd:
                return ImageManager.GetImageSource("chat_status_dnd.svg", ImageCategory.Chat);
        }

        return ImageManager.GetEmptyImageSource();
    }
    public static ImageSource GetChatPresenceImage(OneHubChatState chatState, bool includeUnavailable = false)
    {
        switch (chatState)
        {
            case OneHubChatState.Unavailable:
                if (includeUnavailable)
                {
                    return ImageManager.GetImageSource("chat_status_unavailable.svg", ImageCategory.Chat);
                }
                break;

            case OneHubChatState.Available:
            case OneHubChatState.Chat:
                return ImageManager.GetImageSource("chat_status_available.svg", ImageCategory.Chat);

            case OneHubChatState.Away:
            case OneHubChatState.ExtendedAway:
                return ImageManager.GetImageSource("chat_status_away.svg", ImageCategory.Chat);

            case OneHubChatState.Dnd:
                return ImageManager.GetImageSource("chat_status_dnd.svg", ImageCategory.Chat);
        }

        return ImageManager.GetEmptyImageSource();
    }
    /// <summary>
    /// Text counterpart of the OneHubChatState image overload, with the same grouping. The resource
    /// keys keep the XMPP enum naming even though the input is the OneHub state.
    /// </summary>
    public static string GetChatPresenceText(OneHubChatState chatState, bool includeUnavailable = false)
    {
        switch (chatState)
        {
            case OneHubChatState.Unavailable:
                if (includeUnavailable)
                {
                    return Localization.LocalizationResource.EnumXmppPresenceStateUnavailable;
                }
                break;

            case OneHubChatState.Available:
            case OneHubChatState.Chat:
                return Localization.LocalizationResource.EnumXmppPresenceStateAvailable;

            case OneHubChatState.Away:
            case OneHubChatState.ExtendedAway:
                return Localization.LocalizationResource.EnumXmppPresenceStateAway;

            case OneHubChatState.Dnd:
                return Localization.LocalizationResource.EnumXmppPresenceStateDoNotDisturb;
        }

        return string.Empty;
    }
}
