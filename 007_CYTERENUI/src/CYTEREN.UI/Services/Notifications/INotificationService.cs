/*
 * Holds notifications exposed as a DynamicData change-set stream, together with a counter stream.
 * TryShowNotification reports its outcome as a bool; entries are removed singly, all at once, or
 * as chat notifications optionally filtered by jabberId.
 */
using System;
using DynamicData;
using CYTEREN.UI.Services.Notifications.Models;

namespace CYTEREN.UI.Services.Notifications
{
    public interface INotificationService
    {
        IObservable<int> NotificationCounterChanged { get; }

        IObservable<IChangeSet<INotification>> ConnectNotifications();

        bool TryShowNotification(INotification notification);

        void RemoveNotification(INotification notification);

        void ClearNotifications();

        void ClearChatNotifications(string jabberId = null);

        void ResetNotificationCounter();
    }
}
