using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

/// <summary>
/// Represents a notification view model for permission changed alerts.
/// </summary>
public class PermissionChangedNotificationViewModel : NotificationViewModel<PermissionChangedNotification>
{
    /// <summary>
    /// Gets the notification text content.
    /// </summary>
    public string Text => Notification.Text;



    /// <summary>
    /// Initializes a new instance of the <see cref="PermissionChangedNotificationViewModel" /> class.
    /// </summary>
    /// <param name="notification">The permission changed notification to represent.</param>
    /// <param name="notificationService">The notification service for dependency injection.</param>
    public PermissionChangedNotificationViewModel(
      PermissionChangedNotification notification,
      INotificationService notificationService = null) : base(notification, notificationService)
    {
        // Title and Timestamp are read once here, while Text reads the notification on every
        // access.
        Title = notification.Title;
        // Every permission change shows the same lock icon; only the text, title and timestamp
        // vary.
        ImageUri = Various.ImageManager.GetImageUri("lock.svg", Various.ImageCategory.Common);
        Timestamp = notification.Timestamp;
    }
}
