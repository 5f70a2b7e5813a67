using DynamicData;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Various.Interfaces;

public interface IChatStatusPresetsService
{
    IObservable<IChangeSet<ChatStatusPreset>> Connect();

    void AddChatStatusPreset(XmppPresenceState xmppPresenceState, string message);
    void RemoveChatStatusPreset(ChatStatusPreset chatStatusPreset);
    void SaveChatStatusPresets();
}
