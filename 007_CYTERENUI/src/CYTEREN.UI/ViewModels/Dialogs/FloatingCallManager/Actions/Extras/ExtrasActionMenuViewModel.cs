/*
 * Builds the extras menu for a call group, with commands for DTMF, chat, queue query, recording,
 * phone switching, contact creation, memo email and call-response web views. The constructor takes
 * its services, then derives enable-state observables from the primary call participant and the
 * user's permissions, and each of these drives one command's canExecute. Most handlers read the
 * current primary participant from CallGroupProxy when they run, then call a domain service or
 * open a dialog. A filtered, bound list of web views stays live for the UI until Dispose tears
 * down that subscription and the commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Extras;

#region

#endregion

public class ExtrasActionMenuViewModel : DisposableReactiveObject
{
    #region FIELDS

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = new();
    private bool _disposed;
    private readonly IWebViewService _webViewService;
    private readonly IPhoneService _phoneService;
    private readonly IWorkspaceService _workspaceService;
    private readonly IDialogService _dialogService;
    private readonly IOneHubChatService _oneHubChatService;
    private readonly IChatConversationFactory _chatConversationFactory;
    /// <summary>
    /// Populated only by the Bind in the constructor; it holds call-response web views flagged to
    /// appear in the call menu.
    /// </summary>
    private readonly ReadOnlyObservableCollection<WebView> _webViewCallResponses;

    #endregion

    #region PROPERTIES

    public CallGroupProxy CallGroupProxy { get; }

    public ReadOnlyObservableCollection<WebView> WebViewCallResponses => _webViewCallResponses;

    [ObservableAsProperty] public OneHubCallState CallState { get; }

    public ReactiveCommand<string, Unit> CommandPlayDtmf { get; }

    public ReactiveCommand<Unit, Unit> CommandOpenChatSession { get; }

    public ReactiveCommand<Unit, Unit> CommandOpenQueueQueryDialog { get; }

    public ReactiveCommand<Unit, Unit> CommandToggleRecording { get; }

    public ReactiveCommand<Unit, Unit> CommandSwitchPhone { get; }

    public ReactiveCommand<Unit, Unit> CommandOpenCreateContactDialog { get; }

    public ReactiveCommand<Unit, Unit> CommandSendEmail { get; }

    public ReactiveCommand<WebView, Unit> CommandUpdateWebView { get; }

    #endregion

    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
    public ExtrasActionMenuViewModel(CallGroupProxy callGroupProxy,
        IOneHubMeService? oneHubMeService = null,
        IWebViewService? webViewService = null,
        IPhoneService? phoneService = null,
        IWorkspaceService? workspaceService = null,
        IDialogService? dialogService = null,
        IOneHubChatService? chatService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null)
    {
        // The null defaults let callers pass only a call group, as ExtrasActionViewModel does, and
        // leave each service to EnsureService.
        _webViewService = ValidateUtils.EnsureService(webViewService);
        _phoneService = ValidateUtils.EnsureService(phoneService);
        _workspaceService = ValidateUtils.EnsureService(workspaceService);
        _dialogService = ValidateUtils.EnsureService(dialogService);
        _oneHubChatService = ValidateUtils.EnsureService(chatService);
        _chatConversationFactory = ValidateUtils.EnsureService(chatConversationFactory);
        oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);

        CallGroupProxy = callGroupProxy;

        // Keeps only CallResponse entries that are WebViewUrl with ShowInCallMenu set; 25 is
        // DynamicData's reset threshold, so a larger batch of changes resets the list instead of
        // applying item by item.
        _webViewService.Connect()
            .Filter(webView =>
                webView.WebViewType == WebViewType.CallResponse && webView is WebViewUrl { ShowInCallMenu: true })
            .Bind(out _webViewCallResponses, 25)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Switch re-targets to whichever participant is currently primary and drops the previous
        // one's CallState stream; null participants are skipped, so the last connected flag stays
        // in place.
        var isCallConnectedObservable = CallGroupProxy.WhenAnyValue(x => x.PrimaryCallParticipantProxy)
            .WhereNotNull()
            .Select(callParticipant => callParticipant.WhenAnyValue(x => x.CallState)
                .Select(callState => callState == OneHubCallState.Connected))
            .Switch();

        // Chat is enabled only when the peer has a non-empty user id, is not the current user, and
        // instant_messaging is granted. StartWith seeds the current grant so CombineLatest can
        // emit before any permission event arrives. Example: peer "u1", not me, granted gives
        // true, and a later revoke event for instant_messaging gives false.
        var primaryCallParticipantChatConnectedObservable = callGroupProxy
            .WhenAnyValue(callGroup => callGroup.PrimaryCallParticipantProxy)
            .WhereNotNull()
            .Select(primaryCallParticipant => primaryCallParticipant.WhenAnyValue(participantProxy =>
                participantProxy.PeerUserId))
            .Switch()
            .CombineLatest(oneHubMeService.PermissionChanged
                    .Where(permission => permission.Name == "instant_messaging")
                    .Select(permission => permission.Granted)
                    .StartWith(oneHubMeService
                        .IsPermissionGranted("instant_messaging")),
                (peerUserId, isInstantMessagingGranted) =>
                    new
                    {
                        peerUserId,
                        isInstantMessagingGranted
                    })
            .Select(x => !string.IsNullOrEmpty(x.peerUserId) && !oneHubMeService.IsUserMe(x.peerUserId) &&
                         x.isInstantMessagingGranted);

        // Re-emits when either the primary participant or its BotOutput changes; the queue query
        // is available once at least one bot output entry exists.
        var aiBotObservable = callGroupProxy.WhenAnyValue(callGroup => callGroup.PrimaryCallParticipantProxy.BotOutput)
            .Select(botOutput => botOutput.Count > 0);

        // The recording permission is read only when the connected flag emits, so a permission
        // change alone does not update the command until CallState changes.
        var canRecordObservable = isCallConnectedObservable
            .Select(isCallConnected =>
                isCallConnected && oneHubMeService.IsPermissionGranted("call_recording"));

        // Creating a contact needs addressbook permission and a peer with no user id. The value is
        // recomputed only on addressbook permission events, not when the participant changes.
        // StartWith comes after ObserveOn, so the initial value is emitted on the subscribing
        // thread.
        var observableCanEditAddress = oneHubMeService
            .PermissionChanged
            .Where(permission => permission.Name == "addressbook")
            .Select(permission => permission.Granted &&
                                  string.IsNullOrEmpty(CallGroupProxy.PrimaryCallParticipantProxy?.PeerUserId))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(oneHubMeService.IsPermissionGranted("addressbook") &&
                       string.IsNullOrEmpty(CallGroupProxy.PrimaryCallParticipantProxy?.PeerUserId));

        // DTMF, email and web-view commands have no canExecute observable and stay enabled.
        CommandPlayDtmf = ReactiveCommand.CreateFromTask<string>(PlayDtmfAsync);
        CommandOpenChatSession =
            ReactiveCommand.CreateFromTask(OpenChatSessionAsync, primaryCallParticipantChatConnectedObservable);
        CommandOpenQueueQueryDialog = ReactiveCommand.Create(OpenQueueQueryDialog, aiBotObservable);
        CommandToggleRecording = ReactiveCommand.CreateFromTask(ToggleRecordingAsync, canRecordObservable);
        CommandSwitchPhone = ReactiveCommand.CreateFromTask(SwitchPhoneAsync, isCallConnectedObservable);
        CommandOpenCreateContactDialog = ReactiveCommand.CreateFromTask(OpenCreateContactDialogAsync, observableCanEditAddress);
        CommandSendEmail = ReactiveCommand.Create(SendEmail);
        CommandUpdateWebView = ReactiveCommand.Create<WebView>(UpdateWebView);
    }

    private async Task PlayDtmfAsync(string dtmfKey)
    {
        await _phoneService.PlayDtmfAsync(CallGroupProxy.PrimaryCallParticipantId, dtmfKey);
    }

    /// <summary>
    /// An empty or null chat id ends the action without a dialog or error.
    /// </summary>
    private async Task OpenChatSessionAsync()
    {
        var chatId = await _oneHubChatService.GetChatIdAsync(CallGroupProxy.PrimaryCallParticipantProxy.PeerUserId);
        if (string.IsNullOrEmpty(chatId))
        {
            return;
        }

        // The factory task is not awaited here; its continuation shows the chat view model at the
        // top-left, passing the chat id and a localized error message to the dialog service.
        _chatConversationFactory.CreateAsync(chatId)
            .Await(viewModel => _dialogService
                    .Show(viewModel, chatId, LocalizationResource.ErrorChatSessionCouldNotBeOpened, null, false,
                        ScreenPosition.TopLeft),
                false);
    }

    private void OpenQueueQueryDialog()
    {
        // Peer number, connected timestamp and bot output are read once and handed to the dialog
        // model, which is shown with Show rather than ShowDialog.
        var callParticipantProxy = CallGroupProxy.PrimaryCallParticipantProxy;
        var viewModel = new QueueQueryDialogModel(callParticipantProxy.PeerNumber,
            callParticipantProxy.ConnectedTimestamp,
            callParticipantProxy.BotOutput);
        _dialogService
            .Show(viewModel, nameof(QueueQueryDialogModel));
    }

    private async Task ToggleRecordingAsync()
    {
        // Recording is toggled only through MonitorAsync; this class keeps no recording state of
        // its own.
        await _phoneService.MonitorAsync(CallGroupProxy.PrimaryCallParticipantId);
    }

    private async Task SwitchPhoneAsync()
    {
        await _phoneService.SwitchPhoneAsync(CallGroupProxy.PrimaryCallParticipantId);
    }

    private async Task OpenCreateContactDialogAsync()
    {
        // Prefills the card with the peer's name and number; a null result means nothing is shown.
        var viewModel = await AddressBookEditCardViewModel.Instance(CallGroupProxy.PrimaryCallParticipantProxy
            .PeerName, CallGroupProxy.PrimaryCallParticipantProxy.PeerNumber
        );
        if (viewModel == null)
        {
            return;
        }

        _dialogService
            .ShowDialog(viewModel, nameof(AddressBookEditCardViewModel));
    }

    private void SendEmail()
    {
        var peerDisplayName = CallGroupProxy.PrimaryCallParticipantProxy.PeerName;
        var peerNumber = CallGroupProxy.PrimaryCallParticipantProxy.PeerNumber;
        var isOutGoingCallDirection = CallGroupProxy.CallDirection == OneHubCallDirection.Outgoing;
        // A display name counts only when it is non-empty and differs from the number, so a peer
        // shown only as its number gets the short subject.
        var isValidPeerDisplayName =
            !string.IsNullOrEmpty(peerDisplayName) && peerDisplayName != peerNumber;
        // "f" gives a long date with short time in the current culture.
        var dateTimeString = DateTime.Now.ToString("f");
        var subject = isOutGoingCallDirection
            ? (isValidPeerDisplayName
                ? LocalizationResource.CallMemoEmailSubjectLongOutbound
                : LocalizationResource.CallMemoEmailSubjectOutbound)
            : (isValidPeerDisplayName
                ? LocalizationResource.CallMemoEmailSubjectLongInbound
                : LocalizationResource.CallMemoEmailSubjectInbound);

        // Argument count follows the subject choice: the long subjects get name, number and date;
        // the short ones get number and date. Example: an incoming call whose name equals its
        // number "100" uses CallMemoEmailSubjectInbound with {"100", date}.
        subject = string.Format(subject, isValidPeerDisplayName
            ? new object[] { peerDisplayName, peerNumber, dateTimeString }
            : new object[]
            {
                peerNumber, dateTimeString
            });

        // No recipient is set, and the subject text is used as both subject and body.
        ProcessUtils.OpenEmail(string.Empty, subject, subject);
    }

    private void UpdateWebView(WebView? webView)
    {
        // A null web view or one with an empty id is ignored.
        if (string.IsNullOrEmpty(webView?.Id))
        {
            return;
        }

        try
        {
            // Looks for a WebViewUrl workspace frame showing this web view; the cast assumes such
            // frames carry WebViewWorkspaceFrameContentInfo, and SingleOrDefault throws if more
            // than one frame matches.
            var workspaceFrameViewModel = _workspaceService
                .FindFrames(WorkspaceFrameContentType.WebViewUrl)
                .Where(wF => wF.ContentInfo is not null)
                .SingleOrDefault(vm => ((WebViewWorkspaceFrameContentInfo)vm.ContentInfo!).WebViewId
                    .Equals(webView.Id));
            if (!string.IsNullOrEmpty(workspaceFrameViewModel.Id))
            {
                // An open frame is updated through a content action carrying the peer number.
                _workspaceService.RaiseContentAction(new CallResponseContentAction(webView.Id,
                    CallGroupProxy.PrimaryCallParticipantProxy.PeerNumber));
            }
            else if (webView is WebViewUrl webViewUrl)
            {
                // Without a frame, the web view service triggers the call response directly for
                // the peer number.
                _webViewService.TriggerCallResponse(webViewUrl,
                    CallGroupProxy.PrimaryCallParticipantProxy.PeerNumber, true);
            }
        }
        catch (Exception e)
        {
            // Lookup and dispatch failures are logged and not rethrown, so the command itself does
            // not fault.
            _logger.Error(e);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls release resources only once, while the base
        // Dispose still runs every time.
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CommandPlayDtmf?.Dispose();
                CommandOpenChatSession?.Dispose();
                CommandToggleRecording?.Dispose();
                CommandSwitchPhone?.Dispose();
                CommandOpenCreateContactDialog?.Dispose();
                CommandSendEmail?.Dispose();
                CommandUpdateWebView?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
