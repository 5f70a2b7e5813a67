/*
 * Represents a voicemail notification that can be played back in place. It sets the title, the
 * voicemail icon and the timestamp from the notification. It owns an AudioPlayerViewModel that
 * receives this object, through IRequireAudioPlayerViewModel, as its source of audio file
 * information.
 */
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;


namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class VoicemailNotificationViewModel : NotificationViewModel<VoicemailNotification>, IRequireAudioPlayerViewModel
{
    private bool _disposed;
    public AudioPlayerViewModel AudioPlayerViewModel { get; }
    /// <summary>
    /// Always false for voicemail entries.
    /// </summary>
    public bool IsRecordedCall => false;

    public VoicemailNotificationViewModel(VoicemailNotification voicemailNotification, 
        INotificationService? notificationService = null) : base(voicemailNotification, notificationService)
    {
        Title = voicemailNotification.Title;
        ImageUri = ImageManager.GetImageUri("voicemail.svg", ImageCategory.Common);
        Timestamp = voicemailNotification.Timestamp;

        // Created after the base constructor has assigned Notification, which TryGetAudioFileInfo
        // reads.
        AudioPlayerViewModel = new AudioPlayerViewModel(this);
    }

    /// <summary>
    /// Always returns true: the id and timestamp come from the wrapped notification, and the folder
    /// is always null.
    /// </summary>
    public bool TryGetAudioFileInfo(out string? id, out DateTime timestamp, out OneHubVoicemailFolder? voiceMailFolder)
    {
        id = Notification.Id;
        timestamp = Notification.Timestamp;
        voiceMailFolder = null;

        return true;
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The player is owned here and disposed only once, before the base disposes the
                // remove command.
                AudioPlayerViewModel?.Dispose();
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
