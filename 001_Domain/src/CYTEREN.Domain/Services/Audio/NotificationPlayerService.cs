using NLog;

namespace CYTEREN.Domain.Services.Audio;

/// <summary>
/// Plays a notification sound (e.g. on a new chat message) once on the system's default output device; where no
/// sound device can be opened (e.g. on Linux) nothing is heard.
/// </summary>
public class NotificationPlayerService : INotificationPlayerService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public async Task PlayAsync(string soundFileOnNewChatMessage)
    {
        try
        {
            using var player = AudioDeviceHelper.OpenPlayer(soundFileOnNewChatMessage, null, out var sound);
            await using var _ = sound;
            var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            player.PlaybackStopped += (_, _) => stopped.TrySetResult();
            player.Play();
            await stopped.Task;
        }
        catch (Exception exception)
        {
            Logger.Warn($"Notification sound {soundFileOnNewChatMessage} not played: {exception.Message}");
        }
    }
}
