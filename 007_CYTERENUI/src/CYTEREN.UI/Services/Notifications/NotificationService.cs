/*
 * Gathers incoming faxes, missed calls and voicemails from the backend services into one
 * observable notification list, with a capped counter published beside it. The constructor
 * subscribes to each source. Each handler filters and enriches its event, then passes a
 * notification model to TryShowNotification. That method rejects a repeated non-empty Id, flashes
 * the main window, and appends the item while raising the counter or dropping the oldest entry. A
 * disconnect empties the list and resets the counter. Dispose releases every subscription and the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using DynamicData;
using NLog;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Connection.Models;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.Domain.Utils;
using Splat;

namespace CYTEREN.UI.Services.Notifications;

/// <summary>
/// Provides methods to access notifications.
/// </summary>
public sealed class NotificationService : INotificationService
{
    #region Private fields
    /// <summary>
    /// Cap for the counter. Once the counter has reached it, each further add removes the oldest
    /// list item instead of counting up.
    /// </summary>
    private const short MaxNotificationCounter = 50;

    private bool _disposed;
    private readonly IDisposable _cleanUp;
    private readonly IOneHubFaxService _oneHubFaxService;
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IDialogService _dialogService;
    private readonly IContactResolverService _contactResolverService;
    /// <summary>
    /// Emits every new counter value; created as a replay subject in the constructor.
    /// </summary>
    private readonly ISubject<int> _notificationCounterChanged;
    /// <summary>
    /// Declared nullable because Dispose sets it to null.
    /// </summary>
    private SourceList<INotification>? _notificationSourceList;
    /// <summary>
    /// Backing field, read directly in comparisons. Writes go through NotificationCounter so that
    /// every change is published.
    /// </summary>
    private int _notificationCounter;
    /// <summary>
    /// Read-only mirror of the group memberships, kept current by the Bind in the constructor and
    /// read by the missed-call filter.
    /// </summary>
    private readonly ReadOnlyObservableCollection<OneHubGroupMembership> _groups;
    #endregion

    #region Properties
    /// <summary>
    /// The setter stores the value and then emits it, so ++, -= and resets all reach
    /// NotificationCounterChanged subscribers.
    /// </summary>
    private int NotificationCounter
    {
        get { return _notificationCounter; }
        set
        {
            _notificationCounter = value;
            _notificationCounterChanged.OnNext(value);
        }
    }

    /// <summary>
    /// Occurs when the notification counter needs to be updated.
    /// </summary>
    public IObservable<int> NotificationCounterChanged => _notificationCounterChanged.AsObservable();
    #endregion

    /// <summary>
    /// Initializes new instance of <see cref="NotificationService"/>.
    /// </summary>
    public NotificationService(
        IOneHubConnectionService? oneHubConnectionService = null,
        IOneHubFaxService? oneHubFaxService = null,
        IOneHubJournalService? oneHubJournalService = null,
        IOneHubVoicemailService? oneHubVoicemailService = null,
        IOneHubGroupService? oneHubGroupService = null,
        IDialogService? dialogService = null,
        IContactResolverService? contactResolverService = null
        )
    {
        // Each dependency not passed in is fetched from the Splat locator. The dialog service goes
        // through ValidateUtils.EnsureService instead.
        _oneHubFaxService = oneHubFaxService ?? Splat.Locator.Current.GetService<IOneHubFaxService>()!;
        _dialogService = ValidateUtils.EnsureService(dialogService);
        _contactResolverService = contactResolverService ?? Splat.Locator.Current.GetService<IContactResolverService>()!;

        oneHubConnectionService ??= Splat.Locator.Current.GetService<IOneHubConnectionService>()!;
        oneHubJournalService ??= Splat.Locator.Current.GetService<IOneHubJournalService>()!;
        oneHubVoicemailService ??= Splat.Locator.Current.GetService<IOneHubVoicemailService>()!;
        oneHubGroupService ??= Splat.Locator.Current.GetService<IOneHubGroupService>()!;

        // Replays only the latest value, so a view that subscribes late still receives the current
        // counter once any value has been set.
        _notificationCounterChanged = new ReplaySubject<int>(1);
        _notificationSourceList = new SourceList<INotification>();

        // Only disconnected states pass the filter. Each one empties the list and resets the
        // counter to zero.
        IDisposable connectionStateSubscribe = oneHubConnectionService.ServicesConnectionStatusChanged
                                                                        .Where(connectionState =>
                                                                                connectionState.Disconnected)
                                                                        .Subscribe(_ =>
                                                                        {
                                                                            ClearNotifications();
                                                                        });

        // Each created fax, journal entry or voicemail is routed to its own handler, which decides
        // whether a notification is shown.
        IDisposable faxListSubscribe = _oneHubFaxService.FaxEntryCreated.Subscribe(NotifyAboutFaxAsync);
        IDisposable journalEntryCreatedSubscribe = oneHubJournalService.JournalEntryCreated.Subscribe(NotifyAboutMissedCall);
        IDisposable voiceListSubscribe = oneHubVoicemailService.VoiceMailCreated.Subscribe(NotifyAboutVoicemail);

        // Binds the group memberships into _groups. DisposeMany disposes items as they leave the
        // list, and pipeline errors are logged rather than rethrown.
        var groupsSubscribe = oneHubGroupService
                                .Connect()
                                .Bind(out _groups)
                                .DisposeMany()
                                .SubscribeWithErrorLogging(
                                    _logger,
                                    "Error in groups observable pipeline");

        // Bundles the five subscriptions so that Dispose can release them with one call.
        _cleanUp = Disposable.Create(() =>
                                            {
                                                connectionStateSubscribe.Dispose();
                                                faxListSubscribe.Dispose();
                                                journalEntryCreatedSubscribe.Dispose();
                                                voiceListSubscribe.Dispose();
                                                groupsSubscribe.Dispose();
                                            });
    }

    #region Remote data mapping
    /// <summary>
    /// An async void handler: nothing awaits it, so download failures are caught and logged here.
    /// </summary>
    private async void NotifyAboutFaxAsync(OneHubFaxEntry faxEntry)
    {
        // Only inbox entries raise a notification. Faxes in other folders are ignored.
        if (faxEntry.FaxFolder != OneHubFaxFolder.Inbox)
        {
            // don't show notification when the user sent something
            return;
        }

        try
        {
            // The fax is downloaded before the notification is built so that it can carry the
            // local file path. If the download fails, nothing is shown.
            string faxFilePath = await _oneHubFaxService.DownloadFaxAsync(faxEntry.Id);
            // The result is discarded, so a fax whose Id is already listed is dropped silently.
            _ = TryShowNotification(new FaxNotification(faxEntry, faxFilePath));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error while downloading incoming fax");
        }
    }

    private async void NotifyAboutMissedCall(OneHubJournalEntry? journalEntry)
    {
        // Only incoming calls with a missed-call answer type go on.
        if (journalEntry.CallDirection != OneHubCallDirection.Incoming) return;
        if (journalEntry.AnswerType != OneHubJournalEntryAnswerType.MissedCall) return;

        string groupId = journalEntry.GroupId;

        bool isGroupCall = !string.IsNullOrEmpty(groupId);

        // For a group call, the notification is suppressed if a known membership with that group
        // Id is not logged on. A group Id absent from _groups does not suppress it.
        if (isGroupCall && _groups
                                .Where(groupSetting => groupSetting.Id.Equals(groupId))
                                .Any(groupSetting => !groupSetting.IsLoggedOn))
        {
            return;
        }

        // Each flag is true when the setting for that kind of call is off. Example: a group call
        // with ShowMissedGroupCallNotification false sets showNotificationGroup to true, and the
        // method returns without a notification.
        bool showNotificationNoGroup = !SettingsManager.Settings.ShowMissedCallNotification && !isGroupCall;
        bool showNotificationGroup = !SettingsManager.Settings.ShowMissedGroupCallNotification && isGroupCall;

        if (showNotificationNoGroup || showNotificationGroup) return;

        string name = journalEntry.RemoteParticipant.Name;

        // If the journal entry carries no name, the number is resolved through the contact
        // resolver. A null result keeps the original name, and CallNotification then uses the
        // number as title.
        if (!name.HasName())
        {
            string? tempName = await _contactResolverService.ResolveNumberToNameAsync(journalEntry.RemoteParticipant.Number);
            name = tempName ?? name;
        }

        _ = TryShowNotification(new CallNotification(name, journalEntry.RemoteParticipant.Number, journalEntry.StartTimestamp));
    }

    private async void NotifyAboutVoicemail(OneHubVoicemailEntry? voicemailEntry)
    {
        if (voicemailEntry is null)
        {
            return;
        }

        string name = voicemailEntry.RemoteParticipant.Name;

        // Same name lookup as for missed calls.
        if (!name.HasName())
        {
            string? tempName = await _contactResolverService.ResolveNumberToNameAsync(voicemailEntry.RemoteParticipant.Number);
            name = tempName ?? name;
        }

        // Falls back to the number when neither the entry nor the resolver supplied a name.
        string displayInfo = name.HasName()
                            ? name
                            : voicemailEntry.RemoteParticipant.Number;

        _ = TryShowNotification(new VoicemailNotification(voicemailEntry.Id, displayInfo, voicemailEntry.StartTimestamp));
    }
    #endregion

    /// <summary>
    /// Returns an observable to track changes to the notifications.
    /// </summary>
    public IObservable<IChangeSet<INotification>> ConnectNotifications() => _notificationSourceList.Connect();

    /// <summary>
    /// Tries to add the given notification to the notification list.
    /// </summary>
    public bool TryShowNotification(INotification notification)
    {
        string notificationId = notification.Id;

        // Duplicates are detected only by a non-empty Id. Notifications with a null or empty Id,
        // such as CallNotification, are always added. A duplicate returns false before the window
        // flashes.
        if (!string.IsNullOrEmpty(notificationId) &&
            _notificationSourceList.Items.Any(x => x.Id == notificationId))
        {
            // Id is already in the list (and not null or empty)
            return false;
        }

        // Runs for every accepted notification, before it is added.
        WindowUtils.TryFlashWindow(_dialogService.MainWindowHandle);

        // The add and the counter update or trim run inside one Edit, so subscribers receive them
        // as a single change set.
        _notificationSourceList.Edit(innerList =>
        {
            innerList.Add(notification);
            UpdateCounterAndDiscardObsoleteNotification(innerList);
        });
        return true;
    }
    /// <summary>
    /// Counts up to MaxNotificationCounter. Example: at 50, the next add appends its item and
    /// removes index 0, the oldest because items are appended, and the counter stays at 50. The
    /// counter is separate from the list length: after ResetNotificationCounter the list keeps its
    /// items, and trimming starts only once the counter is back at 50.
    /// </summary>
    private void UpdateCounterAndDiscardObsoleteNotification(IList<INotification> innerList)
    {
        if (_notificationCounter < MaxNotificationCounter)
        {
            NotificationCounter++;
        }
        else
        {
            try
            {
                // A failed removal is swallowed, and the newly added item stays in the list.
                innerList.RemoveAt(0);
            }
            catch (Exception)
            {
                // The call shouldn't fail ever, but accessing items in a "shared" collection without lock can always fail
            }
        }
    }

    /// <summary>
    /// Removes the given notification from the notification list.
    /// </summary>
    public void RemoveNotification(INotification notification)
    {
        // A null argument is ignored.
        if (notification is null)
        {
            return;
        }

        // Removal does not change the counter.
        _notificationSourceList.Remove(notification);
    }

    /// <summary>
    /// Clears the notification list.
    /// </summary>
    public void ClearNotifications()
    {
        // Empties the list first, then sets the counter to zero.
        _notificationSourceList.Clear();
        ResetNotificationCounter();
    }

    /// <summary>
    /// Clears the chat message notification of given jabber ID.<br/>
    /// Clears all chat notifications when jabber ID is null.
    /// </summary>
    public void ClearChatNotifications(string? jabberId)
    {
        // Written inside the Edit lambda so that the count is available after the edit has been
        // applied.
        int clearedNotificationCount = 0;

        _notificationSourceList.Edit(innerList =>
        {
            // A null or empty jabberId selects every chat notification. Otherwise only those whose
            // JabberId equals it exactly, by ordinal and case-sensitive comparison, are selected.
            // ToList materializes the selection before RemoveMany, so innerList is not changed
            // while it is being enumerated.
            List<INotification> messagesToClear = string.IsNullOrEmpty(jabberId)
                                                    ? innerList
                                                        .Where(notification =>
                                                            notification is ChatMessageNotification)
                                                        .ToList()
                                                    : innerList
                                                        .Where(notification =>
                                                            notification is ChatMessageNotification chatMessageNotification &&
                                                            chatMessageNotification.JabberId.Equals(jabberId))
                                                        .ToList();

            clearedNotificationCount = messagesToClear.Count;
            innerList.RemoveMany(messagesToClear);
        });

        // Subtracts the removed count but never goes below zero. Counter 5 with 2 cleared gives 3;
        // counter 3 with 5 cleared resets to 0.
        if (_notificationCounter >= clearedNotificationCount)
        {
            NotificationCounter -= clearedNotificationCount;
        }
        else
        {
            ResetNotificationCounter();
        }
    }

    /// <summary>
    /// Sets notification counter to zero.
    /// </summary>
    public void ResetNotificationCounter() => NotificationCounter = 0;

    #region IDisposable
    /// <inheritdoc cref="IDisposable.Dispose()"/>
    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed)
        {
            return;
        }

        // Subscriptions are released first, so no further events reach the list while it is being
        // disposed.
        _cleanUp?.Dispose();
        _notificationSourceList?.Dispose();
        _notificationSourceList = null;

        _disposed = true;
    }
    #endregion
}
