/*
 * Notification for a permission change, with a localized fixed title, the local time of its
 * creation and caller-supplied text. Its constant Id makes NotificationService.TryShowNotification
 * refuse a second one while one is still listed.
 */
using System;
using CYTEREN.Localization;

namespace CYTEREN.UI.Services.Notifications.Models
{
    public class PermissionChangedNotification : INotification
    {
        public PermissionChangedNotification(string text)
        {
            Title = LocalizationResource.CommonPermissionChanged;
            Timestamp = DateTime.Now;
            Text = text;
        }

        public string Id => "PermissionChangedNotification";

        /// <summary>
        /// Gets title to display.
        /// </summary>
        public string Title { get; }

        public DateTime Timestamp { get; }
        public string Text { get; set; }
    }
}
