/*
 * Builds the state behind a focus-area panel: the user's name, primary phone, selected signal
 * number and its group, the chat presence text, how many of the user's own always-redirects are
 * enabled, and a sorted list of notification view models. The constructor wires every one of these
 * as an Rx pipeline from the injected services onto the UI scheduler, and registers each
 * subscription in _cleanUp so that Dispose tears them all down together. Boolean popup flags drive
 * the creation and disposal of child view models, and events from those children set the flags
 * back to false. Commands toggle do-not-disturb, clear notifications and run a confirmed logout
 * that reopens the login dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Login;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using CYTEREN.UI.ViewModels.FocusArea.Controls;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;
using CYTEREN.UI.ViewModels.OwnPresence;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils.Utils;
using DynamicData.Aggregation;
using CYTEREN.UI.Utils;
using CYTEREN.Domain.Utils;

namespace CYTEREN.UI.ViewModels.FocusArea;

/// <summary>
/// ViewModel for the focus area 
/// </summary>
public class FocusAreaViewModel : DisposableReactiveObject
{
    #region Constructors

    public FocusAreaViewModel(IAuthenticationService? authenticationService = null,
        IOneHubMeService? oneHubMeService = null,
        IOneHubGroupService? groupService = null,
        IOneHubRedirectService? oneHubRedirectService = null,
        INotificationService? notificationService = null,
        IStatusService? statusService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
    {
        _authenticationService = ValidateUtils.EnsureService(authenticationService);
        _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
        _groupService = ValidateUtils.EnsureService(groupService);
        _dialogService = ValidateUtils.EnsureService(dialogService);
        _notificationService = ValidateUtils.EnsureService(notificationService);
        _statusService = ValidateUtils.EnsureService(statusService);
        // Kept as a local because the redirect service is needed only to build the
        // enabled-redirect count pipeline further down.
        var _oneHubRedirectService = ValidateUtils.EnsureService(oneHubRedirectService);

        // Turns the notification change set into view models sorted newest first by Timestamp and
        // binds them into _notifications on the scheduler. DisposeMany disposes a view model once
        // its notification leaves the set. SubscribeMany gives each item its own subscription to
        // CloseAfterActionExecuted, which closes the main popup, and ends that subscription when
        // the item is removed.
        _notificationService
            .ConnectNotifications()
            .Transform(CreateNotificationViewModel)
            .Sort(SortExpressionComparer<NotificationViewModel>.Descending(notification => notification.Timestamp))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _notifications)
            .DisposeMany()
            .SubscribeMany(notificationViewModel =>
                notificationViewModel.WhenAnyObservable(x => x.CloseAfterActionExecuted)
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Subscribe(_ => IsPopupOpen = false))
            .SubscribeWithErrorLogging(_logger, "Error in notifications observable pipeline")
            .DisposeWith(_cleanUp);

        _oneHubMeService.UserChanged
            .Select(user => user?.Name)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.OwnName)
            .DisposeWith(_cleanUp);

        // A null primary phone becomes an empty string rather than null, so the bound name is
        // cleared instead of left unset.
        _oneHubMeService.PrimaryPhoneChanged
            .Select(phone => phone == null ? string.Empty : phone.Name.GetFriendlyPhoneId())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.FriendlyPrimaryPhoneName)
            .DisposeWith(_cleanUp);

        // Null emissions are dropped, so the property keeps the last resolved number when the
        // service reports no signal number.
        _oneHubMeService.SignalPhoneNumberChanged
            .WhereNotNull()
            .Select(signalPhoneNumber => signalPhoneNumber.PhoneNumber.ResolvedNumber)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.SelectedSignalPhoneNumber)
            .DisposeWith(_cleanUp);

        // Resolves the group name asynchronously. An empty GroupId yields an empty string without
        // calling the group service, and a null name from the service is also mapped to an empty
        // string.
        _oneHubMeService.SignalPhoneNumberChanged
            .WhereNotNull()
            .SelectMany(async signalPhoneNumber =>
                string.IsNullOrEmpty(signalPhoneNumber.GroupId) ?
                    string.Empty :
                    await _groupService.GetGroupNameAsync(signalPhoneNumber.GroupId) ?? string.Empty
            )
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.SelectedSignalPhoneNumberGroupName)
            .DisposeWith(_cleanUp);

        // The group label is shown only while a non-empty group name is present, for example
        // "Sales" gives true and "" gives false.
        this.WhenAnyValue(x => x.SelectedSignalPhoneNumberGroupName)
            .Select(name => !string.IsNullOrEmpty(name))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.SelectedSignalPhoneNumberGroupVisible)
            .DisposeWith(_cleanUp);

        // Only changes to the "redirection" permission pass the filter. StartWith sits after
        // ObserveOn, so the current grant state is emitted synchronously on subscription and the
        // property is correct before the first change event arrives.
        _oneHubMeService.PermissionChanged
            .Where(permission => permission.Name == "redirection")
            .Select(permission => permission.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith([_oneHubMeService.IsPermissionGranted("redirection")])
            .ToPropertyEx(this, x => x.IsRedirectionGranted)
            .DisposeWith(_cleanUp);

        // WhenAnyValue emits the initial false at construction. The child view model is therefore
        // null until the popup is first opened, is created fresh each time it opens, and is
        // disposed when it closes.
        this.WhenAnyValue(x => x.IsChatStatusPresetsPopupOpen)
            .Select(CreateOrDisposeChatStatusPresetsViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.ChatStatusPresetsViewModel)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.IsPhonesPopupOpen)
            .Select(CreateOrDisposePhonesViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.PhonesViewModel)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.IsSignalPhoneNumberPopupOpen)
            .Select(CreateOrDisposeDisplayNumberViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.SimpleSignalPhoneNumbersViewModel)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.IsOwnAlwaysRedirectionsPopupOpen)
            .Select(CreateOrDisposeOwnAlwaysRedirectionsViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.OwnAlwaysRedirectsViewModel)
            .DisposeWith(_cleanUp);

        // Prefers the explicit chat state message over the generic presence text. The pipeline
        // reads through OwnPresenceViewModel, so it produces values only once that property and
        // its PresenceStateProxy are set.
        this.WhenAnyValue(x => x.OwnPresenceViewModel.PresenceStateProxy.ChatStateMessage, x => x.OwnPresenceViewModel.ChatPresenceText)
            .Select(GetChatPresenceMessage)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.ChatPresenceMessage)
            .DisposeWith(_cleanUp);

        // Counts the user's own always-type redirects that are currently enabled, excluding group
        // redirects and null entries. AutoRefresh re-runs the IsEnabled filter when a proxy's flag
        // changes. For example, three always-redirects with two enabled give 2, and disabling one
        // drops the count to 1. DisposeMany disposes the proxies once their redirects are removed.
        _oneHubRedirectService.Connect()
            .Filter(redirect => redirect != null
                && !redirect.IsGroupRedirect
                && redirect.RedirectType == OneHubRedirectType.RedirectAlways)
            .Transform(redirect => new OneHubRedirectProxy(redirect))
            .DisposeMany()
            .AutoRefresh(x => x.IsEnabled)
            .Filter(x => x.IsEnabled)
            .Count()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.EnabledOwnAlwaysRedirections)
            .DisposeWith(_cleanUp);

        // Close all popups
        this.WhenAnyValue(x => x.ChatStatusPresetsViewModel)
            .WhereNotNull()
            .Select(vm => vm.ChatPresenceSet)
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => IsChatStatusPresetsPopupOpen = false)
            .DisposeWith(_cleanUp);

        // Switch keeps only the subscription to the newest PhonesViewModel, so an event from a
        // replaced instance no longer closes the popup.
        this.WhenAnyValue(x => x.PhonesViewModel)
            .WhereNotNull()
            .Select(vm => vm.PrimaryPhoneSet)
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => IsPhonesPopupOpen = false)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.SimpleSignalPhoneNumbersViewModel)
            .WhereNotNull()
            .Select(vm => vm.SignalPhoneNumberSet)
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => IsSignalPhoneNumberPopupOpen = false)
            .DisposeWith(_cleanUp);

        // Opening the redirect settings dialog closes both the redirect popup and the main popup,
        // so the dialog is not covered by them.
        this.WhenAnyValue(x => x.OwnAlwaysRedirectsViewModel)
            .WhereNotNull()
            .Select(vm => vm.RedirectSettingsDialogOpened)
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                IsOwnAlwaysRedirectionsPopupOpen = false;
                IsPopupOpen = false;
            })
            .DisposeWith(_cleanUp);

        // The commands are created last, after all pipelines exist. Dispose releases them along
        // with _cleanUp.
        CommandToggleDnd = ReactiveCommand.CreateFromTask(ToggleDndAsync);
        CommandClearNotifications = ReactiveCommand.Create(ClearNotifications);
        CommandLogout = ReactiveCommand.CreateFromTask(LogoutAsync);
    }

    /// <summary>
    /// Example: ("In a meeting", "Available") returns "In a meeting", and ("", "Available") or
    /// (null, "Available") returns "Available".
    /// </summary>
    private string GetChatPresenceMessage((string? chatStateMessage, string? chatPresenceText) chatPresenceArgs)
    {
        var (chatStateMessage, chatPresenceText) = chatPresenceArgs;
        return string.IsNullOrEmpty(chatStateMessage) ? chatPresenceText : chatStateMessage;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Creates an instance of a notification view model based on a notification.
    /// </summary>
    /// <param name="notification">Notification.</param>
    /// <returns>Instance of a specialized notification view model or null, if the given notification is not specialized.</returns>
    private NotificationViewModel? CreateNotificationViewModel(INotification notification)
    {
        // Maps each notification to a view model by its concrete type. Every type except chat
        // messages also receives the notification service. Any other notification type maps to
        // null.
        return notification switch
        {
            Services.Notifications.Models.CallNotification callNotification
                => new Controls.CallNotificationViewModel(callNotification, notificationService: _notificationService),

            Services.Notifications.Models.ChatMessageNotification chatMessageNotification
                => new Controls.ChatMessageNotificationViewModel(chatMessageNotification),

            Services.Notifications.Models.FaxNotification faxNotification
                => new Controls.FaxNotificationViewModel(faxNotification, notificationService: _notificationService),

            Services.Notifications.Models.VoicemailNotification voicemail
                => new Controls.VoicemailNotificationViewModel(voicemail, notificationService: _notificationService),

            Services.Notifications.Models.UpdateNotification updateNotification
                => new Controls.UpdateNotificationViewModel(updateNotification, notificationService: _notificationService),

            Services.Notifications.Models.PermissionChangedNotification permissionChangedNotification
                => new Controls.PermissionChangedNotificationViewModel(permissionChangedNotification, notificationService: _notificationService),

            _ => null
        };
    }

    /// <summary>
    /// On close, the current instance is read from the property and disposed before the pipeline
    /// replaces the property with null. The three methods that follow use the same pattern for
    /// their own popups.
    /// </summary>
    private ChatStatusPresetsViewModel? CreateOrDisposeChatStatusPresetsViewModel(bool isChatStatusPresetsPopupOpen)
    {
        if (isChatStatusPresetsPopupOpen) return new ChatStatusPresetsViewModel();

        ChatStatusPresetsViewModel?.Dispose();
        return null;
    }

    private PhonesViewModel? CreateOrDisposePhonesViewModel(bool isPhonesPopupOpen)
    {
        if (isPhonesPopupOpen) return new PhonesViewModel();

        PhonesViewModel?.Dispose();
        return null;
    }

    private SimpleSignalPhoneNumbersViewModel? CreateOrDisposeDisplayNumberViewModel(bool isOpen)
    {
        if (isOpen) return new SimpleSignalPhoneNumbersViewModel();

        SimpleSignalPhoneNumbersViewModel?.Dispose();
        return null;
    }

    private OwnAlwaysRedirectsViewModel? CreateOrDisposeOwnAlwaysRedirectionsViewModel(bool isOwnAlwaysRedirectionsPopupOpen)
    {
        if (isOwnAlwaysRedirectionsPopupOpen) return new OwnAlwaysRedirectsViewModel();

        OwnAlwaysRedirectsViewModel?.Dispose();
        return null;
    }

    /// <summary>
    /// Does nothing until the presence proxy is available. Otherwise it sends the inverse of the
    /// current DoNotDisturb flag to the service.
    /// </summary>
    private async Task ToggleDndAsync()
    {
        if (OwnPresenceViewModel?.PresenceStateProxy == null) return;

        Tracking.TrackMetrics("FocusArea", "Toggle DND");
        var isDnd = OwnPresenceViewModel?.PresenceStateProxy?.DoNotDisturb ?? true;
        await _oneHubMeService.SetDoNotDisturbAsync(!isDnd);
    }

    private void ClearNotifications()
    {
        Tracking.TrackMetrics("FocusArea", "Clear notifications");
        // Each view model is asked to remove its own notification rather than the bound collection
        // being cleared directly, because _notifications is read-only and mirrors the service.
        foreach (var notification in _notifications)
        {
            notification.RemoveNotification();
        }
    }

    /// <summary>
    /// Reads the user setting on every call, so changing it takes effect at the next logout.
    /// </summary>
    private static bool IsLogoutMessageRequired() => !SettingsManager.Settings.SuppressLogoutMessage;

    /// <summary>
    /// Returns true when logout should be cancelled, meaning the dialog did not report true. If the
    /// callback has not set dialogResult by the time ShowDialog returns, the value stays null and
    /// logout is cancelled as well.
    /// </summary>
    private bool IsDesiredToLogout()
    {
        bool? dialogResult = null;

        _dialogService.ShowDialog<LogoutMessageViewModel>(
            nameof(LogoutMessageViewModel),
            b => dialogResult = b,
            null,
            true,
            ScreenPosition.Center);

        return !(dialogResult.HasValue && dialogResult.Value);
    }

    private async Task LogoutAsync()
    {
        // The confirmation dialog is shown only when the setting requires it. If the user does not
        // confirm, nothing below runs.
        if (IsLogoutMessageRequired() && IsDesiredToLogout())
        {
            return;
        }

        Tracking.TrackMetrics("FocusArea", "Logout");
        var offlineMessage = SettingsManager.Settings.AutoPresenceOfflineMessage;

        // The configured offline presence message is sent before logging out, while the session is
        // presumably still valid. An empty or null setting skips this step.
        if (!string.IsNullOrEmpty(offlineMessage))
        {
            await _statusService.SetPresenceMessageAsync(offlineMessage);
        }

        await _authenticationService.LogoutAsync(true, true);

        // Clears the stored password and turns off saving it, so the next login dialog does not
        // reuse the old credentials.
        SettingsManager.Settings.Password = string.Empty;
        SettingsManager.Settings.SavePassword = false;

        _logger.Debug("Trigger login dialog");
        // If the login dialog ends with false or with no result, the main window is closed.
        _dialogService.ShowDialog<LoginViewModel>(
            nameof(LoginViewModel),
            dialogResult =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    _dialogService.MainWindow?.Close();
                }
            },
            null,
            true,
            ScreenPosition.Center
        );
    }

    /// <summary>
    /// The _disposed flag makes repeated calls release _cleanUp and the commands only once, while
    /// base.Dispose still runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposing _cleanUp ends every constructor pipeline, including the property
                // helpers and the notification binding.
                _cleanUp.Dispose();
                // Managed ressources need to be disposed here
                CommandToggleDnd?.Dispose();
                CommandClearNotifications?.Dispose();
                CommandLogout?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion


    #region Properties

    /// <summary>
    /// Set from outside. Until it has a PresenceStateProxy, ChatPresenceMessage stays unset and
    /// ToggleDnd does nothing.
    /// </summary>
    [Reactive]
    public OwnPresenceViewModel? OwnPresenceViewModel { get; set; }

    /// <summary>
    /// Main popup flag. Notification actions and the redirect settings dialog set it to false.
    /// </summary>
    [Reactive]
    public bool IsPopupOpen { get; set; }

    /// <summary>
    /// Setting this to true creates ChatStatusPresetsViewModel, and setting it back to false
    /// disposes it. The other popup flags below work the same way for their own view models.
    /// </summary>
    [Reactive]
    public bool IsChatStatusPresetsPopupOpen { get; set; }

    [Reactive]
    public bool IsPhonesPopupOpen { get; set; }

    [Reactive]
    public bool IsSignalPhoneNumberPopupOpen { get; set; }

    [Reactive]
    public bool IsOwnAlwaysRedirectionsPopupOpen { get; set; }

    /// <summary>
    /// Non-null only while its popup flag is true.
    /// </summary>
    [ObservableAsProperty]
    public ChatStatusPresetsViewModel? ChatStatusPresetsViewModel { get; }

    [ObservableAsProperty]
    public PhonesViewModel? PhonesViewModel { get; }

    [ObservableAsProperty]
    public SimpleSignalPhoneNumbersViewModel? SimpleSignalPhoneNumbersViewModel { get; }

    [ObservableAsProperty]
    public OwnAlwaysRedirectsViewModel? OwnAlwaysRedirectsViewModel { get; }

    [ObservableAsProperty]
    public string? ChatPresenceMessage { get; }

    [ObservableAsProperty]
    public string? OwnName { get; }

    [ObservableAsProperty]
    public string? FriendlyPrimaryPhoneName { get; }

    [ObservableAsProperty]
    public string? SelectedSignalPhoneNumber { get; }

    [ObservableAsProperty]
    public string? SelectedSignalPhoneNumberGroupName { get; }

    /// <summary>
    /// Derived from SelectedSignalPhoneNumberGroupName being non-empty.
    /// </summary>
    [ObservableAsProperty]
    public bool SelectedSignalPhoneNumberGroupVisible { get; }

    /// <summary>
    /// Number of enabled, non-group always-redirects, kept current by the AutoRefresh pipeline.
    /// </summary>
    [ObservableAsProperty]
    public int EnabledOwnAlwaysRedirections { get; }

    /// <summary>
    /// Starts from IsPermissionGranted("redirection") and then follows changes to that permission.
    /// </summary>
    [ObservableAsProperty]
    public bool IsRedirectionGranted { get; }

    /// <summary>
    /// See field <see cref="_notifications" />.
    /// </summary>
    public ReadOnlyObservableCollection<NotificationViewModel> Notifications => _notifications;

    /// <summary>
    /// Runs ToggleDndAsync.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandToggleDnd { get; }

    /// <summary>
    /// Runs ClearNotifications.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandClearNotifications { get; }

    /// <summary>
    /// Runs LogoutAsync, including its optional confirmation dialog.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandLogout { get; }

    #endregion


    #region Variables

    /// <summary>
    /// Auth service.
    /// </summary>
    private readonly IAuthenticationService _authenticationService;

    /// <summary>
    /// Service for me endpoints.
    /// </summary>
    private readonly IOneHubMeService _oneHubMeService;

    /// <summary>
    /// Service for group endpoints.
    /// </summary>
    private readonly IOneHubGroupService _groupService;

    /// <summary>
    /// Service for notifications.
    /// </summary>
    private readonly INotificationService _notificationService;

    /// <summary>
    /// Service for status.
    /// </summary>
    private readonly IStatusService _statusService;

    /// <summary>
    /// Service for dialogs.
    /// </summary>
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Standard logger.
    /// </summary>
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Disposables.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = [];

    /// <summary>
    /// Disposed indicator.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Observable collection of notification view models.
    /// </summary>
    private readonly ReadOnlyObservableCollection<NotificationViewModel> _notifications;

    #endregion
}
