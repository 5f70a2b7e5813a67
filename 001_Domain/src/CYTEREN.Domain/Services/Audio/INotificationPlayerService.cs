/*
 * NotificationPlayerService ends the task when playback stops or fails to start.
 */
namespace CYTEREN.Domain.Services.Audio;

public interface INotificationPlayerService
{
    Task PlayAsync(string soundFileOnNewChatMessage);
}
