/*
 * Exposes chat status presets as a DynamicData change-set stream keyed by string, added from a
 * presence state and message, removed by instance.
 */
using DynamicData;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Chat;

public interface IChatStatusPresetsService
{
    IObservable<IChangeSet<ChatStatusPreset, string>> Connect();

    void AddChatStatusPreset(XmppPresenceState xmppPresenceState, string message);
    void RemoveChatStatusPreset(ChatStatusPreset chatStatusPreset);
}
