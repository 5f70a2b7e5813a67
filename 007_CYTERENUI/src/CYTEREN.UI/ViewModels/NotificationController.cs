/*
 * Turns events from the connection, chat, phone, permission, authentication, SIP device, Windows
 * session, transcription, update and toast-activation sources into toasts, in-app notifications,
 * sounds, dialog closing, logouts and login dialogs. All of this is wired in the constructor as Rx
 * subscriptions. Each subscription goes into one CompositeDisposable, and Dispose ends them
 * together. Most pipelines move to the injected scheduler, or to RxApp.MainThreadScheduler, before
 * they touch dialogs or views. The two ShowLoginDialog variants share a cached "LoginViewModel"
 * key, so only one login dialog is open at a time.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

using DynamicData;

using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;

using NLog;

using NetSparkleUpdater;

using ReactiveUI;

using SolvaRia.Utils.Utils;

using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.ImProvider;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.SipDevice;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models.WebViewApi;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.Services.Toasts.Models;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Login;
using CYTEREN.UI.ViewModels.Widgets.Chat;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.Views.Widgets.Chat;

using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels;

public partial class NotificationController : IDisposable
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Holds every subscription created in the constructor, so disposing it stops all event
    /// handling at once.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    /// Set by Dispose so that a second call does nothing.
    /// </summary>
    private bool _disposed = false;

    private readonly IAuthenticationService _authenticationService;
    private readonly IOneHubMeService _oneHubMeService;
    private readonly IImProviderService _imProviderService;
    private readonly IChatService _chatService;
    private readonly IPhoneService _phoneService;

    private readonly IChatConversationFactory _chatConversationFactory;
    private readonly IDialogService _dialogService;
    private readonly IWindowInteropService _windowInteropService;
    private readonly INotificationService _notificationService;
    private readonly IToastService _toastService;
    private readonly IStatusService _statusService;
    private readonly INotificationPlayerService _notificationPlayerService;
    private readonly IWorkspaceService _workspaceService;
    private readonly ILoginRequestBus _loginRequestBus;

    // Locals
    // ------
    private bool _notifiedAboutNewUpdate;

    /// <summary>
    /// Every dependency goes through ValidateUtils.EnsureService. The connection, SIP device,
    /// transcription and update services are needed only to set up subscriptions, so they stay
    /// local and are not stored. A given scheduler replaces both RxApp.MainThreadScheduler and, in
    /// the permission pipeline, RxApp.TaskpoolScheduler.
    /// </summary>
    public NotificationController(IAuthenticationService? authenticationService = null,
                                  IOneHubConnectionService? oneHubConnectionService = null,
                                  IOneHubMeService? oneHubMeService = null,
                                  IOneHubSipDeviceService? oneHubSipDeviceService = null,
                                  IOneHubTranscriptionSessionService? oneHubTranscriptionSessionService = null,
                                  IImProviderService? imProviderService = null,
                                  IChatService? chatService = null,
                                  IPhoneService? phoneService = null,
                                  IChatConversationFactory? chatConversationFactory = null,
                                  IDialogService? dialogService = null,
                                  IWindowInteropService? windowInteropService = null,
                                  INotificationService? notificationService = null,
                                  IToastService? toastService = null,
                                  IUpdateService? updateService = null,
                                  IStatusService? statusService = null,
                                  INotificationPlayerService? notificationPlayerService = null,
                                  IWorkspaceService? workspaceService = null,
                                  ILoginRequestBus? loginRequestBus = null,
                                  IScheduler? scheduler = null)
    {
        _authenticationService = ValidateUtils.EnsureService(authenticationService);
        _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
        _imProviderService = ValidateUtils.EnsureService(imProviderService);
        _chatService = ValidateUtils.EnsureService(chatService);
        _phoneService = ValidateUtils.EnsureService(phoneService);

        _chatConversationFactory = ValidateUtils.EnsureService(chatConversationFactory);
        _dialogService = ValidateUtils.EnsureService(dialogService);
        _windowInteropService = ValidateUtils.EnsureService(windowInteropService);
        _notificationService = ValidateUtils.EnsureService(notificationService);
        _toastService = ValidateUtils.EnsureService(toastService);
        _statusService = ValidateUtils.EnsureService(statusService);
        _notificationPlayerService = ValidateUtils.EnsureService(notificationPlayerService);
        _workspaceService = ValidateUtils.EnsureService(workspaceService);
        _loginRequestBus = ValidateUtils.EnsureService(loginRequestBus);

        // These reassign the parameters themselves and are used only below in this constructor.
        oneHubConnectionService = ValidateUtils.EnsureService(oneHubConnectionService);
        oneHubSipDeviceService = ValidateUtils.EnsureService(oneHubSipDeviceService);
        oneHubTranscriptionSessionService = ValidateUtils.EnsureService(oneHubTranscriptionSessionService);
        updateService = ValidateUtils.EnsureService(updateService);

        // The Do runs before the filter, so UpdateImProviderConnectionState sees both connected
        // and disconnected states. Only a disconnect goes on to close the listed dialogs on the UI
        // scheduler.
        _cleanUp.Add(oneHubConnectionService
                            .ServicesConnectionStatusChanged
                            .Select(servicesConnectionStatus => servicesConnectionStatus.Connected)
                            .Do(UpdateImProviderConnectionState)
                            .Where(isConnected => !isConnected)
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(_ => CloseDialogs()));

        // Requests to show the chat for a jabber id are handled on the UI scheduler.
        _cleanUp.Add(_imProviderService
                            .ShowRelatedChatChanged
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(ShowRelatedChat));

        // Merges the message lists of every peer-to-peer chat session and keeps only newly added
        // messages. A message passes only if the new-message notification setting is on, the
        // message is incoming and unseen, and its conversation is not visible. It then plays a
        // sound and shows the toast and notification.
        _cleanUp.Add(_chatService
                            .ConnectPeer2PeerChatSessions()
                            .MergeMany(chatSession => chatSession.Connect())
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .SelectMany(changes => changes.Where(change => change.Reason == ListChangeReason.Add)
                                                         .Select(change => change.Item.Current))
                            .WhereNotNull()
                            .Where(_ => SettingsManager.Settings.ShowNotificationOnNewChatMessage)
                            .Where(ShouldNotifyForIncomingMessage)
                            .SelectMany(async chatMessage =>
                            {
                                // Because this projection is asynchronous, several messages can be
                                // checked at the same time, and their results may come out in a
                                // different order than the messages arrived.
                                var isChatSessionVisible = await IsChatSessionVisibleAsync(chatMessage);
                                return new
                                {
                                    ChatMessage = chatMessage,
                                    IsChatSessionVisible = isChatSessionVisible
                                };
                            })
                            .Where(x => !x.IsChatSessionVisible)
                            .Select(x => x.ChatMessage)
                            .Where(chatMessage =>
                            {
                                // A message newer than both the process start and the current
                                // connection passes on to the sound and toast without any further
                                // check.
                                if (IsMessageRecent(chatMessage))
                                {
                                    return true;
                                }

                                // Older messages first try an in-app notification only. The result
                                // is a nullable bool, and only false continues. So a shown
                                // notification (true) and a null result both drop the message
                                // here, and a refused one (false) falls through to the sound and
                                // full toast.
                                var notificationShownResult = TryShowIncomingChatMessageReceivedOfflineNotification(chatMessage);
                                return notificationShownResult is false;
                            })
                            .Do(PlaySoundForChatMessage)
                            .Subscribe(ShowIncomingChatMessageNotification));

        // AutoRefreshOnObservable turns each CallStateChanged of a call group into a Refresh
        // change, which is how HandleRefreshedCall sees state transitions. Change reasons other
        // than Add, Refresh and Remove are ignored.
        _cleanUp.Add(_phoneService
                            .Connect()
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .AutoRefreshOnObservable(callGroup => callGroup.CallStateChanged)
                            .Subscribe(changes =>
                            {
                                foreach (var change in changes)
                                {
                                    var callGroup = change.Current;

                                    switch (change.Reason)
                                    {
                                        case ChangeReason.Add:
                                            HandleAddedCall(callGroup);
                                            break;
                                        case ChangeReason.Refresh:
                                            HandleRefreshedCall(callGroup);
                                            break;
                                        case ChangeReason.Remove:
                                            HandleRemovedCall(callGroup);
                                            break;
                                    }
                                }
                            }));

        // ShouldProcessPermission runs on the UI scheduler because it can log out, open the login
        // dialog or close chat dialogs. The text lookup, notification and toast then run on the
        // task pool. A toast is shown only when the notification call returned true. Subscribe has
        // no handler because the work is done by the side effects.
        _cleanUp.Add(_oneHubMeService
                            .PermissionChanged
                            .Where(permission => permission.IsChanged)
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Where(ShouldProcessPermission)
                            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                            .Select(GetPermissionChangedText)
                            .WhereNotNull()
                            .Where(TryShowPermissionChangedNotification)
                            .Do(ShowPermissionChangedToast)
                            .Subscribe());

        // Only RefreshTokenExpired and UnknownError pass the filter. Logout runs on the emitting
        // thread before the switch to the UI scheduler. Its second argument is true only for
        // RefreshTokenExpired. The dialog receives the same code, because the fallback branch can
        // only be UnknownError here.
        _cleanUp.Add(_authenticationService
                            .RefreshedExpiredToken
                            .Where(connectionStateCode => connectionStateCode is ConnectionStateCode.RefreshTokenExpired or ConnectionStateCode.UnknownError)
                            .Do(connectionStateCode => Logout(false, connectionStateCode == ConnectionStateCode.RefreshTokenExpired))
                            .Do(b => _logger.Debug("Trigger login dialog, token refresh failed"))
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(connectionStateCode => ShowLoginDialog(ConnectionState.Disconnected, connectionStateCode == ConnectionStateCode.RefreshTokenExpired ? ConnectionStateCode.RefreshTokenExpired : ConnectionStateCode.UnknownError)));

        // A SIP device registration elsewhere logs out with both flags false and then shows the
        // login dialog with NewLoginIncoming.
        _cleanUp.Add(oneHubSipDeviceService
                            .SipDeviceRegisteredElsewhere
                            .Do(b => Logout(false, false))
                            .Do(b => _logger.Debug("Trigger login dialog, SIP device registered elsewhere"))
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(b => ShowLoginDialog(ConnectionState.Disconnected, ConnectionStateCode.NewLoginIncoming)));

        _cleanUp.Add(_phoneService
                            .CallOnChosenPhoneFailedChanged
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(ShowCallOnChosenPhoneFailedToast));

        // Every emitted code shows the login dialog as Disconnected. Only RefreshTokenExpired and
        // UnauthenticatedGrpc also log out first, with the second flag true.
        _cleanUp.Add(oneHubConnectionService
                            .LoginFormRequiredChanged
                            .Do(connectionError =>
                            {
                                if (connectionError is
                                    ConnectionStateCode.RefreshTokenExpired or
                                    ConnectionStateCode.UnauthenticatedGrpc)
                                {
                                    _logger.Debug("Trigger login dialog, unauthenticated gRPC connection");
                                    Logout(false, true);
                                }
                            })
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(ShowLoginDialog));

        // When the session becomes active, the auto-login variant of ShowLoginDialog runs. When it
        // becomes inactive, the app logs out with both flags false.
        _cleanUp.Add(_statusService
                            .WindowsSessionActiveChanged
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(isSessionActive =>
                            {
                                if (isSessionActive)
                                {
                                    _logger.Debug("Windows session became active, trigger login dialog and possibly login automatically");
                                    ShowLoginDialog();
                                }
                                else
                                {
                                    _logger.Debug("Windows session became inactive, disconnect but keep token ...");
                                    Logout(false, false);
                                    _logger.Debug("... completed");
                                }
                            }));

        // There is no ObserveOn here, so the transcription toast is shown on whichever thread
        // raises TranscriptionReady.
        _cleanUp.Add(oneHubTranscriptionSessionService
                            .TranscriptionReady
                            .WhereNotNull()
                            .Subscribe(ShowCallTranscriptionToast));

        // The Where runs before the Do that sets the flag, so the first non-null update gets
        // through and every later one is filtered out.
        _cleanUp.Add(updateService
                            .NewestUpdateChanged
                            .WhereNotNull()
                            .Where(b => !_notifiedAboutNewUpdate)
                            .Do(b => _notifiedAboutNewUpdate = true)
                            .Subscribe(ShowUpdateAvailableNotification));

        // Adapts the static OnActivated event of ToastNotificationManagerCompat into an observable
        // and parses the argument string before switching to the UI scheduler. The handler's Task
        // is not awaited by Subscribe, so its failures do not reach the error callback. An error
        // from the event source ends this subscription after it is logged.
        _cleanUp.Add(System.Reactive.Linq.Observable
                            .FromEvent<OnActivated, ToastNotificationActivatedEventArgsCompat>(handler => handler.Invoke,
                                                                                               h => ToastNotificationManagerCompat.OnActivated += h,
                                                                                               h => ToastNotificationManagerCompat.OnActivated -= h)
                            .Select(toastArgs => (arguments: ToastArguments.Parse(toastArgs.Argument), userInput: toastArgs.UserInput))
                            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                            .Subscribe(args => HandleToastNotificationCallbackAsync(args.arguments, args.userInput),
                                       ex => _logger.Error(ex,
                                                           ex is InvalidOperationException
                                                               ? "Could not initialize ToastNotificationManagerCompat. Please check if HKEY_CURRENT_USER\\SOFTWARE\\Classes\\AppUserModelId is a temporary hive."
                                                               : "Could not initialize ToastNotificationManagerCompat")));
    }

    /// <summary>
    /// Closes the dialogs registered under these view-model keys. The constructor calls this after
    /// the services connection is lost.
    /// </summary>
    private void CloseDialogs()
    {
        _dialogService.CloseAll("MainViewModel",
                                "CompactViewModel",
                                "LoginViewModel",
                                "CloseMessageViewModel",
                                "SettingsViewModel",
                                "FloatingCallManagerViewModel");
    }

    /// <summary>
    /// Creates the conversation view model asynchronously, then shows it keyed by the jabber id at
    /// the top left of the main screen. The key is the same one IsChatConversationVisible later
    /// looks up.
    /// </summary>
    private void ShowRelatedChat(string jabberId)
    {
        _chatConversationFactory.CreateAsync(jabberId).Await(chatConversationViewModel =>
        {
            _dialogService.Show(chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened, startupPositionOnMainScreen: ScreenPosition.TopLeft);
        });
    }

    /// <summary>
    /// While the Windows session is locked, the toast gets an empty string instead of the message
    /// text, so message content is not shown on the lock screen.
    /// </summary>
    private void ShowIncomingChatMessageNotification(ChatMessage chatMessage)
    {
        _toastService.ShowChatMessageToast(chatMessage.DisplayName,
                                           chatMessage.PeerJabberId,
                                           _statusService.IsWindowsSessionLocked ? string.Empty : chatMessage.MessageText);

        _logger.Debug($"{chatMessage.DisplayName} - {chatMessage.Timestamp}");
        _notificationService?.TryShowNotification(new ChatMessageNotification(chatMessage));
    }

    /// <summary>
    /// Only incoming messages that have not been seen qualify.
    /// </summary>
    private bool ShouldNotifyForIncomingMessage(ChatMessage chatMessage) => !chatMessage.Outbound && !chatMessage.Seen;

    /// <summary>
    /// Both comparisons are strict. A message stamped exactly at the connection timestamp counts as
    /// not recent and goes the in-app-notification-only route.
    /// </summary>
    private bool IsMessageRecent(ChatMessage chatMessage) => chatMessage.Timestamp > ProcessUtils.GetProcessStartTime() && chatMessage.Timestamp > _authenticationService.ConnectionTimestamp;

    /// <summary>
    /// The cheap dialog check runs first. The workspace query runs only when no active conversation
    /// dialog exists for the peer.
    /// </summary>
    private async Task<bool> IsChatSessionVisibleAsync(ChatMessage chatMessage)
    {
        var isChatSessionVisible = IsChatConversationVisible(chatMessage.PeerJabberId);
        if (!isChatSessionVisible)
        {
            isChatSessionVisible = await IsChatContentVisibleAsync(chatMessage.PeerJabberId);
        }

        return isChatSessionVisible;
    }

    /// <summary>
    /// The result is null only when _notificationService is null. The chat pipeline treats that
    /// like true and drops the message.
    /// </summary>
    private bool? TryShowIncomingChatMessageReceivedOfflineNotification(ChatMessage chatMessage)
    {
        _logger.Debug($"{chatMessage.DisplayName} - {chatMessage.Timestamp}");
        return _notificationService?.TryShowNotification(new ChatMessageNotification(chatMessage));
    }

    /// <summary>
    /// PlayAsync is started but not awaited, so the pipeline does not wait for the sound to finish.
    /// </summary>
    private void PlaySoundForChatMessage(ChatMessage chatMessage)
    {
        if (!SettingsManager.Settings.PlaySoundOnNewChatMessage)
        {
            return;
        }

        _notificationPlayerService.PlayAsync(SettingsManager.Settings.SoundFileOnNewChatMessage);
    }

    /// <summary>
    /// Looks up the conversation dialog cached under the jabber id and reads IsActive through the
    /// dispatcher. A missing or null view counts as not visible.
    /// </summary>
    private bool IsChatConversationVisible(string jabberId)
    {
        if (!_dialogService.TryGetCachedView(jabberId, out var view))
        {
            return false;
        }

        return DispatcherUtils.Invoke(() => view?.IsActive is true);
    }

    /// <summary>
    /// Returns false immediately when the main window is not activated. Otherwise it asks the
    /// selected workspace's Chat frame whether its selected session belongs to this peer.
    /// SelectedWorkspace must be non-null here, and the frame content must be a ChatViewModel or
    /// null, because the cast is direct.
    /// </summary>
    private async Task<bool> IsChatContentVisibleAsync(string jabberId)
    {
        // Check if the main window is activated
        if (!_windowInteropService.IsApplicationActivated())
        {
            return false;
        }

        return await _workspaceService.QueryFrameContentAsync(_workspaceService.SelectedWorkspace!.Id,
                                                             WorkspaceFrameContentType.Chat,
                                                             content => ((ChatViewModel?)content)?.SelectedChatSessionFieldViewModel?.PeerJabberId == jabberId);
    }

    /// <summary>
    /// Outbound calls get no toast. An incoming call must have a PrimaryCallParticipant, which is
    /// dereferenced with the null-forgiving operator.
    /// </summary>
    private void HandleAddedCall(Domain.Services.Call.Phone.Models.CallGroup callGroup)
    {
        if (callGroup.IsOutbound)
        {
            return;
        }

        ShowIncomingCallToast(callGroup.CallGroupId,
                              callGroup.PrimaryCallParticipant!);
    }

    /// <summary>
    /// When the state reaches OK, the incoming-call toast for that group is removed. Other states
    /// leave it in place.
    /// </summary>
    private void HandleRefreshedCall(Domain.Services.Call.Phone.Models.CallGroup callGroup)
    {
        if (callGroup.CallState == Domain.Services.Call.Models.OneHubCallState.OK)
        {
            RemoveIncomingCallToast(callGroup.CallGroupId);
        }
    }

    /// <summary>
    /// The incoming-call toast is always removed first. A missed-call toast follows only for an
    /// inbound, non-voicemail call whose primary participant was never connected and did not
    /// decline manually, and only if the matching setting is on. For example, a group call with
    /// ShowMissedGroupCallNotification off stops at the check, even if ShowMissedCallNotification
    /// is on.
    /// </summary>
    private void HandleRemovedCall(Domain.Services.Call.Phone.Models.CallGroup callGroup)
    {
        RemoveIncomingCallToast(callGroup.CallGroupId);

        var isGroupCall = callGroup.IsGroupCall;
        var showMissedCallNotificationDisabled = !SettingsManager.Settings.ShowMissedCallNotification && !isGroupCall;
        var showMissedGroupCallNotificationDisabled = !SettingsManager.Settings.ShowMissedGroupCallNotification && isGroupCall;
        if (showMissedCallNotificationDisabled ||
            showMissedGroupCallNotificationDisabled ||
            callGroup.IsOutbound ||
            callGroup.PrimaryCallParticipant?.WasConnected is true ||
            callGroup.PrimaryCallParticipant?.IsDeclinedManually is true ||
            callGroup.IsVoicemailCall)
        {
            return;
        }

        ShowMissedCallToast(callGroup.CallGroupId,
                            callGroup.PrimaryCallParticipant!);
    }

    /// <summary>
    /// Passes _phoneService.UseSoftPhone along with the call data, and uses the call group id so
    /// the toast can be removed later by RemoveIncomingCallToast.
    /// </summary>
    private void ShowIncomingCallToast(string callGroupId,
                                       Domain.Services.Call.Phone.Models.CallParticipant callParticipant)
    {
        _toastService.ShowCallToastAsync(callGroupId,
                                         callParticipant.CallParticipantId,
                                         callParticipant.PeerUserId,
                                         callParticipant.PeerName,
                                         callParticipant.PeerNumber,
                                         callParticipant.PeerAvatarHash,
                                         _phoneService.UseSoftPhone).Await();
    }

    /// <summary>
    /// Removes the toasts that were shown under this call group id.
    /// </summary>
    private void RemoveIncomingCallToast(string callGroupId)
    {
        _toastService.RemoveNotifications(callGroupId);
    }

    /// <summary>
    /// The missed-call toast reuses the call group id, so a missed toast and the earlier incoming
    /// toast share one identifier.
    /// </summary>
    private void ShowMissedCallToast(string callGroupId,
                                     Domain.Services.Call.Phone.Models.CallParticipant callParticipant)
    {
        _toastService.ShowCallMissedToastAsync(callGroupId,
                                               callParticipant.PeerName,
                                               callParticipant.PeerNumber,
                                               callParticipant.PeerUserId,
                                               callParticipant.PeerAvatarHash).Await();
    }

    /// <summary>
    /// Granted permissions always pass. Revoking "login", "uci" or "uci_autoprovisioning" logs out
    /// and shows the login dialog, then stops the pipeline. The code shown is
    /// FeatureAutoProvisioningMissing for "uci_autoprovisioning" and FeatureUciMissing for the
    /// other two. Revoking "instant_messaging" closes all chat conversation dialogs and still lets
    /// the notification through.
    /// </summary>
    private bool ShouldProcessPermission(Domain.Services.Me.Models.OneHubPermission permission)
    {
        if (permission.Granted)
        {
            return true;
        }

        if (permission.Name is "login" or "uci" or "uci_autoprovisioning")
        {
            Logout(false, false);
            ShowLoginDialog(ConnectionState.Disconnected,
                            permission.Name == "uci_autoprovisioning"
                                ? ConnectionStateCode.FeatureAutoProvisioningMissing
                                : ConnectionStateCode.FeatureUciMissing);
            return false;
        }

        if (permission.Name is "instant_messaging")
        {
            _dialogService.CloseAll<ChatConversationViewModel>();
        }

        return true;
    }

    /// <summary>
    /// The switch takes the first matching arm. For example, "instant_messaging" granted gives
    /// (true, false, false) and the relogin text. Revoked, it gives (false, false, true) and the
    /// revoked text. "voicemail" granted gives the granted text. An unknown name, or
    /// "uci_autoprovisioning" revoked, gives null, which WhereNotNull drops.
    /// </summary>
    private string? GetPermissionChangedText(Domain.Services.Me.Models.OneHubPermission permission)
    {
        var permissionName = permission.Name;
        var granted = permission.Granted;

        // Permissions that require a relogin
        string[] deferredPermissions = ["instant_messaging",
                                        "uci_autoprovisioning"];

        // Permissions that apply immediately
        string[] immediatePermissions = ["redirection",
                                         "group_redirection",
                                         "fkey_module_key",
                                         "ifmc",
                                         "ifmc_edit",
                                         "calllist",
                                         "voicemail",
                                         "call_recording",
                                         "fax",
                                         "conference",
                                         "addressbook"];

        // The revoke list is the immediate list plus "instant_messaging". A revoked
        // "uci_autoprovisioning" therefore produces no text.
        string[] revokeRelatedPermissions = [.. immediatePermissions, "instant_messaging"];

        return (deferredPermissions.Contains(permissionName) && granted, immediatePermissions.Contains(permissionName) && granted, revokeRelatedPermissions.Contains(permissionName) && !granted) switch
        {
            (true, _, _) => LocalizationResource.PermissionChangedGrantedRequiresRelogin,
            (_, true, _) => LocalizationResource.PermissionChangedGranted,
            (_, _, true) => LocalizationResource.PermissionChangedRevoked,
            _ => null
        };
    }
    
    /// <summary>
    /// The returned flag decides whether the permission pipeline goes on to show the toast.
    /// </summary>
    private bool TryShowPermissionChangedNotification(string permissionChangedText)
    {
        return _notificationService.TryShowNotification(new PermissionChangedNotification(permissionChangedText));
    }

    private void ShowPermissionChangedToast(string permissionChangedText)
    {
        _toastService.ShowPermissionChangedToast(permissionChangedText);
    }

    /// <summary>
    /// Used by the LoginFormRequiredChanged subscription, which only supplies a code. The state is
    /// always Disconnected.
    /// </summary>
    private void ShowLoginDialog(ConnectionStateCode connectionStateCode)
    {
        ShowLoginDialog(ConnectionState.Disconnected,
                        connectionStateCode);
    }

    /// <summary>
    /// Returns early if a login dialog is already cached, so repeated disconnect events do not
    /// stack dialogs. If the dialog closes with no result or false, the main window is closed.
    /// </summary>
    private void ShowLoginDialog(ConnectionState connectionState,
                                 ConnectionStateCode connectionStateCode)
    {
        if (_dialogService.TryGetCachedView("LoginViewModel", out var _))
        {
            // Already open
            return;
        }

        LoginViewModel loginViewModel = new()
        {
            ConnectionStatus = new ConnectionStatus(connectionState, connectionStateCode)
        };

        _logger.Debug("Show login dialog");
        _dialogService.ShowDialog(loginViewModel,
                                  "LoginViewModel",
                                  dialogResult =>
                                  {
                                      if (!dialogResult.HasValue || !dialogResult.Value)
                                      {
                                          _dialogService.MainWindow?.Close();
                                      }
                                  });
    }

    /// <summary>
    /// Used when the Windows session becomes active. If the login dialog is already open, it
    /// publishes an auto-login request on the bus instead of opening a second one. Otherwise it
    /// opens a new dialog with DoAutomaticLogin set. Closing without a true result closes the main
    /// window, as in the other overload.
    /// </summary>
    private void ShowLoginDialog()
    {
        if (_dialogService.TryGetCachedView("LoginViewModel", out var _))
        {
            _loginRequestBus.Publish(new LoginRequest(AutoLogin: true));
            return;
        }

        LoginViewModel loginViewModel = new() { DoAutomaticLogin = true };
        _logger.Debug("Show login dialog");
        _dialogService.ShowDialog(loginViewModel,
                                  "LoginViewModel",
                                  dialogResult =>
                                  {
                                      if (!dialogResult.HasValue || !dialogResult.Value)
                                      {
                                          _dialogService.MainWindow?.Close();
                                      }
                                  });
    }

    /// <summary>
    /// Shows a toast for the phone id on which placing the call failed.
    /// </summary>
    private void ShowCallOnChosenPhoneFailedToast(string phoneId)
    {
        _toastService.ShowCallOnChosenPhoneFailedToast(phoneId);
    }

    private void ShowCallTranscriptionToast(Domain.Services.Transcription.Models.OneHubTranscriptionContent content)
    {
        _toastService.ShowCallTranscriptionReadyToast(content);
    }

    /// <summary>
    /// The toast shows only the update title, while the in-app notification receives the whole
    /// update item.
    /// </summary>
    private void ShowUpdateAvailableNotification(AppCastItem appCastItem)
    {
        _toastService.ShowUpdateAvailableToast(appCastItem.Title);
        _notificationService.TryShowNotification(new UpdateNotification(appCastItem));
    }

    /// <summary>
    /// Toasts without a "ToastType" argument are ignored. CallMissed and any unlisted type fall
    /// through without action. Only the Call branch is awaited.
    /// </summary>
    private async Task HandleToastNotificationCallbackAsync(ToastArguments toastArguments,
                                                            Windows.Foundation.Collections.ValueSet userInput)
    {
        if (!toastArguments.TryGetValue("ToastType", out ToastType toastType))
        {
            return;
        }

        switch (toastType)
        {
            case ToastType.Neon:
                HandleNeonCallToastNotificationCallback(toastArguments);
                break;
            case ToastType.Call:
                await HandleCallToastNotificationCallback(toastArguments);
                break;
            case ToastType.ChatMessage:
                HandleChatMessageToastNotificationCallback(toastArguments, userInput);
                break;
            case ToastType.CallTranscription:
                HandleTranscriptionToastNotificationCallback(toastArguments);
                break;
            case ToastType.CallMissed:
                // Do nothing
                break;
        }
    }

    /// <summary>
    /// Both "uuid" and "ToastNeonCallAction" must be present. If either is missing, the activation
    /// is ignored.
    /// </summary>
    private void HandleNeonCallToastNotificationCallback(ToastArguments toastArguments)
    {
        if (!toastArguments.TryGetValue("uuid", out string? uuid))
        {
            return;
        }

        if (!toastArguments.TryGetValue("ToastNeonCallAction", out ToastNeonCallAction toastNeonCallAction))
        {
            return;
        }

        // The uuid is non-null here because TryGetValue succeeded, which justifies the
        // null-forgiving operator.
        var neonCall = new NeonCall
        {
            Uuid = uuid!,
            ToastNeonCallAction = toastNeonCallAction
        };
            
        // Translate NotificationCallbacks to WebView
        _workspaceService.RaiseContentAction(new SetNeonCallContentAction(neonCall));
    }

    /// <summary>
    /// Disposes every subscription once. After that, no event reaches this controller, and later
    /// calls return immediately.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _cleanUp.Dispose();
        _disposed = true;
    }
}
