/*
 * A notification that an update is available, carrying the app cast item from NetSparkle and
 * stamped with the local time when it is created.
 */
using System;
using NetSparkleUpdater;
using CYTEREN.Localization;

namespace CYTEREN.UI.Services.Notifications.Models
{
    public class UpdateNotification : INotification
    {
        public UpdateNotification(AppCastItem appCastItem)
        {
            AppCastItem = appCastItem;
            Title = LocalizationResource.AboutUpdateAvailable;
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Fixed id, the same for every update notification.
        /// </summary>
        public string Id => "UpdateNotification";

        public string Title { get; }

        public DateTime Timestamp { get; }

        public AppCastItem AppCastItem { get; }
    }
}
