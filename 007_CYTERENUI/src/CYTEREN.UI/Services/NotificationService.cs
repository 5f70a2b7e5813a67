/*
 * Collects notifications for missed calls, new voicemails and new faxes in an observable source
 * list, and counts them. The count is published through a replay subject, so a late subscriber
 * gets the current value at once. Missed calls come from call groups the phone service removes,
 * while voicemail and fax entries arrive through the event service. Each addition also tries to
 * flash the main window. The counter rises on each addition up to a cap, falls when chat
 * notifications are cleared, resets on a full clear, and stays the same on single removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models.Notifications;
using CYTEREN.UI.Services.Notifications;
using INotification = CYTEREN.UI.Services.Notifications.Models.INotification;
using CYTEREN.Utils;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;

namespace CYTEREN.UI.Services
{
    public class NotificationService : INotificationService, IEventReceiver, IDisposable
    {
        /// <summary>
        /// AddNotification increments only while the counter is at most this value, so a counter of
        /// 99 still passes the check and becomes 100, after which it stops.
        /// </summary>
        private const short MaxNotificationCounter = 99;

        private readonly IEventService _eventService;
        private readonly IUciFaxListService _uciFaxListService;
        private bool _disposed;

        private readonly IDisposable _callGroupRemovedSubscribe;
        /// <summary>
        /// Created as ReplaySubject with a buffer of 1, so new subscribers receive the latest
        /// count; nothing is emitted before the first assignment.
        /// </summary>
        private readonly ISubject<int> _notificationCounterChanged;

        private ISourceList<INotification> _notificationSourceList;
        private int _notificationCounter;

        private int NotificationCounter
        {
            get { return _notificationCounter; }
            // Every assignment is published, even one that does not change the value, for example
            // resetting 0 to 0.
            set
            {
                _notificationCounter = value;
                _notificationCounterChanged.OnNext(value);
            }
        }

        public IObservable<int> NotificationCounterChanged => _notificationCounterChanged.AsObservable();

        public List<Domain.Models.Events.EventTypeFilter> EventTypeFilters { get; } = new();

        public List<Domain.Models.Events.EventType> EventTypes { get; } = new()
        {
            Domain.Models.Events.EventType.VoicemailListChanged,
            Domain.Models.Events.EventType.FaxListChanged
        };

        public NotificationService(IEventService eventService = null,
            IUciFaxListService uciFaxListService = null,
            IPhoneService phoneService = null)
        {
            _eventService = eventService ?? Splat.Locator.Current.GetService<IEventService>();
            _uciFaxListService = uciFaxListService ?? Splat.Locator.Current.GetService<IUciFaxListService>();
            phoneService ??= Splat.Locator.Current.GetService<IPhoneService>();

            _notificationCounterChanged = new ReplaySubject<int>(1);

            _notificationSourceList = new SourceList<INotification>();

            _eventService?.Register(this);

            // Only removals from the phone service's list reach OnCallGroupRemoved; without a
            // phone service this stays null, which the null check in Dispose allows for.
            _callGroupRemovedSubscribe = phoneService?.Connect().OnItemRemoved(OnCallGroupRemoved).Subscribe();
        }

        private void OnCallGroupRemoved(Domain.Models.Calls.CallGroup callGroup)
        {
            var callParticipant = callGroup.PrimaryCallParticipant;
            bool appIsActive = NativeUtils.IsApplicationActivated();

            // Only an inbound call with no duration that was not declined manually, while the
            // application is not active, yields a notification; the same call with the application
            // in front yields none.
            if ((callGroup.IsOutbound || callParticipant.Duration > 0 || callParticipant.IsDeclinedManually) ||
                appIsActive)
            {
                return;
            }

            AddNotification(new CallNotification(callParticipant));
        }

        #region IEventReceiver

        public async Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                case Domain.Models.Events.EventType.VoicemailListChanged:
                    // The casts rely on the event class matching its EventType; an event of a
                    // different class throws InvalidCastException here.
                    HandleVoicemailEntry(((UciVoicemailListChangedEvent)eventBase).NewEntry);
                    
                    break;
                case Domain.Models.Events.EventType.FaxListChanged:
                    await HandleFaxEntryAsync(((UciFaxListChangedEvent)eventBase).NewEntry);
                    break;
            }
        }

        private void HandleVoicemailEntry(Domain.Models.Uci.Lists.UciVoiceListEntry newEntry)
        {
            AddNotification(new VoicemailNotification(newEntry));
        }

        private async Task HandleFaxEntryAsync(Domain.Models.Uci.Lists.UciFaxListEntry uciFaxListEntry)
        {
            // The fax notification is added only after the file path arrives; an exception from
            // GetFaxFileAsync passes to the caller of OnEventReceived.
            var imagePath = await _uciFaxListService.GetFaxFileAsync(uciFaxListEntry.Id);
            AddNotification(new FaxNotification(uciFaxListEntry, imagePath));
        }

        public void CleanUpData(bool userChanged)
        {
            ClearNotifications();
        }

        #endregion

        public IObservable<IChangeSet<INotification>> ConnectNotifications()
        {
            return _notificationSourceList.Connect();
        }

        public void AddNotification(INotification notification)
        {
            _notificationSourceList.Add(notification);
            // Flashing happens on every addition, including additions made after the counter has
            // reached its cap.
            WindowUtils.TryFlashWindow(WindowHelper.MainWindowHandle);
            if (_notificationCounter <= MaxNotificationCounter)
            {
                NotificationCounter++;
            }
        }

        public void RemoveNotification(INotification notification)
        {
            if (notification == null)
            {
                return;
            }

            // The counter is left unchanged, so it can differ from the number of items in the
            // list.
            _notificationSourceList.Remove(notification);
        }

        public void ClearNotifications()
        {
            _notificationSourceList.Clear();
            ResetNotificationCounter();
        }

        public void ClearChatNotifications(string jabberId)
        {
            int clearedNotificationCount = 0;

            // Edit runs the filtering and removal as one batch, so subscribers receive a single
            // change set.
            _notificationSourceList.Edit(innerList =>
            {
                var chatNotificationsToRemove =
                    innerList.Where(notification =>
                            notification is ChatMessageNotification chatMessageNotification &&
                            chatMessageNotification.JabberId.Equals(jabberId))
                        .ToList();
                
                clearedNotificationCount = chatNotificationsToRemove.Count;
                innerList.RemoveMany(chatNotificationsToRemove);
            });

            // Subtracts the removed count when it fits; with a counter of 2 and 3 chat
            // notifications removed, the counter is reset to 0 instead of going negative.
            if (_notificationCounter >= clearedNotificationCount)
            {
                NotificationCounter -= clearedNotificationCount;
            }
            else
            {
                ResetNotificationCounter();
            }
        }

        public void ResetNotificationCounter()
        {
            NotificationCounter = 0;
        }

        public void Dispose()
        {
            // Later calls return early, so the subscription and the list are released only once.
            if (_disposed)
            {
                return;
            }

            _callGroupRemovedSubscribe?.Dispose();
            _notificationSourceList?.Dispose();

            // Unregistering stops further voicemail and fax events from reaching this disposed
            // instance.
            _eventService?.Unregister(this);

            _notificationSourceList = null;
            _disposed = true;
        }
    }
}
