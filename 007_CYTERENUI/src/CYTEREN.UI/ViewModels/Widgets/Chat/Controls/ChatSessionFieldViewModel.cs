/*
 * Presents one chat session, either peer-to-peer or multi-user, as a bindable view model for the
 * chat UI. Each constructor copies the session's current subject, last message, unread flag and
 * hidden flag into reactive properties. It then subscribes to the session's change streams so that
 * later updates reach those properties on the UI scheduler, or on an injected scheduler in tests.
 * Messages and file transfers become wrapper view models bound into read-only collections.
 * Commands and the context menu act on the peer, and Dispose releases every subscription, command
 * and the status view model that was created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls;

/// <summary>
/// Peer-to-peer instances come only from CreateAsync, because that constructor is private and needs
/// user details fetched first. Multi-user instances use the public constructor directly.
/// </summary>
public class ChatSessionFieldViewModel : DisposableReactiveObject
{
    private readonly IChatService _chatService;
    private readonly IPhoneService _phoneService;
    private readonly IWorkspaceService _workspaceService;
    private readonly IToastService _toastService;
    private readonly IDialogService _dialogService;
    private readonly IWindowInteropService _windowInteropService;

    private readonly IChatConversationFactory _chatConversationFactory;

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    private bool _disposed;

    /// <summary>
    /// Each constructor assigns only the subscriptions that fit its session kind, so the unused
    /// ones stay null until disposal.
    /// </summary>
    private readonly IDisposable _subjectSubscribe;
    private readonly IDisposable _chatMessagesSubscribe;
    private readonly IDisposable _incomingFileTransfersSubscribe;
    private readonly IDisposable _outgoingFileTransfersSubscribe;
    private readonly IDisposable _lastChatMessageSubscribe;
    private readonly IDisposable _hasNewMessagesSubscribe;
    private readonly IDisposable _hasPeerNameChangedSubscribe;
    private readonly IDisposable _isHiddenSubscribe;
    /// <summary>
    /// Held as the base type so that PeerJabberId, PeerName and HideChatSession work for both
    /// session kinds. SendFile casts it back to the peer-to-peer type.
    /// </summary>
    private readonly BaseChatSession _chatSession;
    private readonly ReadOnlyObservableCollection<ChatMessageViewModel> _chatMessages;

    private readonly ReadOnlyObservableCollection<ChatFileTransferViewModel> _incomingFileTransfers;
    private readonly ReadOnlyObservableCollection<ChatFileTransferViewModel> _outgoingFileTransfers;

    [Reactive]
    public string? Subject { get; private set; }

    /// <summary>
    /// Only for MultiuserChatSessions
    /// </summary>
    [Reactive]
    public List<string>? Participants { get; private set; }

    /// <summary>
    /// Assigned only by the peer-to-peer constructor, so it is null for multi-user sessions unless
    /// a caller sets it.
    /// </summary>
    public Func<Task<List<ContextMenuEntry>?>>? ContextMenuEntries { get; set; }

    public bool IsMultiUserChat { get; private set; }
    public bool IsPersistentMultiUserChat { get; private set; }

    [Reactive]
    public ChatMessage? LastChatMessage { get; private set; }

    public ReadOnlyObservableCollection<ChatMessageViewModel> ChatMessages => _chatMessages;

    public ReadOnlyObservableCollection<ChatFileTransferViewModel> IncomingFileTransfers => _incomingFileTransfers;

    public ReadOnlyObservableCollection<ChatFileTransferViewModel> OutgoingFileTransfers => _outgoingFileTransfers;

    [Reactive]
    public bool HasNewMessages { get; private set; }

    [Reactive]
    public bool IsHidden { get; private set; }

    public BaseChatSession ChatSession => _chatSession;

    public string PeerJabberId => _chatSession.PeerJabberId;

    public ReactiveCommand<string, Unit> CommandPlaceCall { get; }

    public ReactiveCommand<Unit, Unit> CommandSendEmail { get; }

    public ReactiveCommand<Unit, Unit> CommandHideChatSession { get; }

    public ReactiveCommand<Unit, Unit> CommandShowRelatedChat { get; }

    [Reactive]
    public EntityStatusViewModel? EntityStatus { get; private set; }

    /// <summary>
    /// Services that are not passed in are resolved from the Splat locator. Every pipeline uses the
    /// injected scheduler in place of both the main-thread and task-pool schedulers when one is
    /// supplied.
    /// </summary>
    private ChatSessionFieldViewModel(
        Peer2PeerChatSession peer2PeerChatSession,
        UserDetails? userDetails,
        IChatService? chatService = null,
        IPhoneService? phoneService = null,
        IWorkspaceService? workspaceService = null,
        IToastService? toastService = null,
        IDialogService? dialogService = null,
        IWindowInteropService? windowInteropService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null)
    {
        _chatSession = peer2PeerChatSession;
        _chatService = chatService ?? Locator.Current.GetService<IChatService>();
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>();
        _toastService = toastService ?? Locator.Current.GetService<IToastService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        _windowInteropService = windowInteropService.EnsureService<IWindowInteropService>();

        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>();

        Subject = peer2PeerChatSession.PeerName;
        LastChatMessage = peer2PeerChatSession.LastChatMessage;
        HasNewMessages = peer2PeerChatSession.HasNewMessages;
        IsHidden = peer2PeerChatSession.IsHidden;
        IsMultiUserChat = false;
        IsPersistentMultiUserChat = false;
        // A peer with no resolvable user details still gets a status view model in the Other
        // group, so EntityStatus is never null here. The context menu and commands read it without
        // checks.
        EntityStatus = userDetails == null
            ? new EntityStatusViewModel(EntityStatusGroup.Other)
            : new EntityStatusViewModel(userDetails);

        // Re-evaluated whenever EntityStatus is replaced, so the email command stays enabled only
        // while the current status carries a non-empty address.
        var hasUsersEmail = this.WhenAnyValue(x => x.EntityStatus).Select(x => !string.IsNullOrEmpty(x?.Email));

        // Messages are wrapped and sorted by ascending timestamp before they are bound. A change
        // batch larger than 25 items resets the bound collection instead of replaying each change.
        // DisposeMany disposes wrappers as they leave the list.
        _chatMessagesSubscribe = peer2PeerChatSession.Connect()
            .Transform(chatMessage => new ChatMessageViewModel(chatMessage))
            .Sort(SortExpressionComparer<ChatMessageViewModel>.Ascending(chatMessageViewModel => chatMessageViewModel.Timestamp))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _chatMessages, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in peer2peer chat sessions observable pipeline");

        // OnItemAdded runs on the source thread before the transform, so the toast check happens
        // once for each newly added incoming transfer.
        _incomingFileTransfersSubscribe = peer2PeerChatSession.ConnectIncomingFileTransferList()
            .OnItemAdded(SendToastNotification)
            .Transform(fileTransferDetails => new ChatFileTransferViewModel(peer2PeerChatSession, fileTransferDetails))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _incomingFileTransfers, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in incoming file transfers observable pipeline");

        _outgoingFileTransfersSubscribe = peer2PeerChatSession.ConnectOutgoingFileTransferList()
            .Transform(fileTransferDetails => new ChatFileTransferViewModel(peer2PeerChatSession, fileTransferDetails))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _outgoingFileTransfers, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in outgoing file transfers observable pipeline");

        // The throttle delivers only the last value after 150 ms without a new one. For example,
        // three messages arriving 50 ms apart produce one LastChatMessage update, 150 ms after the
        // third.
        _lastChatMessageSubscribe = peer2PeerChatSession.LastChatMessageChanged
            .Throttle(TimeSpan.FromMilliseconds(150), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(lastChatMessage => LastChatMessage = lastChatMessage);

        _hasNewMessagesSubscribe = peer2PeerChatSession.HasNewMessagesChanged
            .Throttle(TimeSpan.FromMilliseconds(150), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(hasNewMessages => HasNewMessages = hasNewMessages);

        // Peer name changes are forwarded without throttling, so Subject follows every rename.
        _hasPeerNameChangedSubscribe = peer2PeerChatSession.HasPeerNameChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(peerName => Subject = peerName);

        _isHiddenSubscribe = peer2PeerChatSession.IsHiddenChanged
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(isHidden => IsHidden = isHidden);

        CommandPlaceCall = ReactiveCommand.CreateFromTask<string>(PlaceCallAsync);
        // The email command is gated on hasUsersEmail. The call, hide and related-chat commands
        // are always executable for peer-to-peer sessions.
        CommandSendEmail = ReactiveCommand.Create(SendEmail, hasUsersEmail);
        CommandHideChatSession = ReactiveCommand.Create(HideChatSession);
        CommandShowRelatedChat = ReactiveCommand.Create(ShowRelatedChat);

        // The list is rebuilt on every invocation, so the call sub-entries reflect the status at
        // the moment the menu opens. Building it awaits the asynchronous creation of those call
        // entries.
        ContextMenuEntries = async () =>
        {
            var list = new List<ContextMenuEntry>(3);

            list.Add(new ContextMenuEntry(LocalizationResource.CommonPlaceCall, ImageManager.GetImageUri("telephone.svg"),
                EntityStatus.PlaceCallWithPhoneCommand, null, await EntityStatus.CreatePlaceCallContextMenuEntriesAsync()));

            list.Add(new ContextMenuEntry(LocalizationResource.CommonSendEmail, ImageManager.GetImageUri("mail.svg", ImageCategory.Common),
                EntityStatus.SendEmailCommand, null, EntityStatus.CreateSendEmailContextMenuEntries()));

            list.Add(new ContextMenuEntry(
                LocalizationResource.ChatExtrasHideChat,
                ImageManager.GetImageUri("eye_closed.svg"),
                CommandHideChatSession));

            return list;
        };
    }

    /// <summary>
    /// Only the dialog service and conversation factory are resolved. The chat, phone, workspace,
    /// toast and window services stay unset, which is why all four commands below are created
    /// permanently disabled.
    /// </summary>
    public ChatSessionFieldViewModel(
        MultiUserChatSession multiUserChatSession,
        IDialogService? dialogService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null)
    {
        _chatSession = multiUserChatSession;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>();

        // The status group depends on whether the multi-user chat is persistent and needs no user
        // lookup.
        EntityStatus = new EntityStatusViewModel(multiUserChatSession.IsPersistentMultiUserChat ? EntityStatusGroup.MultiuserChatPersistent : EntityStatusGroup.MultiuserChat);
        Subject = multiUserChatSession.Subject;
        LastChatMessage = multiUserChatSession.LastChatMessage;
        HasNewMessages = multiUserChatSession.HasNewMessages;
        IsHidden = multiUserChatSession.IsHidden;
        IsMultiUserChat = true;
        IsPersistentMultiUserChat = multiUserChatSession.IsPersistentMultiUserChat;

        // Participants is filled only when the subject changes, not from the initial subject. It
        // is derived by splitting the subject on comma plus space, so "Ann, Bob" yields a list of
        // two names.
        _subjectSubscribe = multiUserChatSession.HasSubjectChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(subject =>
            {
                Subject = subject;
                Participants = subject.Split(", ").ToList();
            });

        _lastChatMessageSubscribe = multiUserChatSession.LastChatMessageChanged
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(lastChatMessage => LastChatMessage = lastChatMessage);

        _hasNewMessagesSubscribe = multiUserChatSession.HasNewMessagesChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(hasNewMessages => HasNewMessages = hasNewMessages);

        // Unlike the peer-to-peer pipeline, messages here are bound in arrival order without
        // sorting. Wrappers are not disposed on removal.
        _chatMessagesSubscribe = multiUserChatSession.Connect()
            .Transform(chatMessage => new ChatMessageViewModel(chatMessage))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _chatMessages, 25)
            .Subscribe();

        // Observable.Return(false) makes CanExecute false for the command's lifetime, so these
        // handlers never run for multi-user sessions.
        CommandPlaceCall = ReactiveCommand.CreateFromTask<string>(PlaceCallAsync, Observable.Return(false));
        CommandSendEmail = ReactiveCommand.Create(SendEmail, Observable.Return(false));
        CommandHideChatSession = ReactiveCommand.Create(HideChatSession, Observable.Return(false));
        CommandShowRelatedChat = ReactiveCommand.Create(ShowRelatedChat, Observable.Return(false));
    }

    /// <summary>
    /// Looks up the peer's user details by its chat id before construction. The lookup result, even
    /// null, decides which status group the instance starts in.
    /// </summary>
    public static async Task<ChatSessionFieldViewModel> CreateAsync(Peer2PeerChatSession peer2PeerChatSession, IEntityDetailsFactory? entityDetailsFactory = null)
    {
        entityDetailsFactory ??= Locator.Current.GetService<IEntityDetailsFactory>();

        return new ChatSessionFieldViewModel(peer2PeerChatSession, await entityDetailsFactory.CreateUserDetailsByChatIdAsync(peer2PeerChatSession.PeerJabberId));
    }

    public void SendFile(string filePath)
    {
        // Sending files is supported only for peer-to-peer sessions. For a multi-user session the
        // call returns without doing anything.
        if (_chatSession is not Peer2PeerChatSession peer2PeerChatSession)
        {
            return;
        }

        _chatService.SendFile(peer2PeerChatSession, filePath);
    }

    /// <summary>
    /// Called for each newly added incoming transfer. It raises a chat toast naming the peer only
    /// when the user would otherwise not notice the transfer.
    /// </summary>
    private void SendToastNotification(FileTransferDetails fileTransferDetails)
    {
        var applicationActivated = _windowInteropService.IsApplicationActivated();
        // The check looks only at the currently selected workspace. A chat panel open in another
        // workspace does not suppress the toast.
        var chatPanelOpen = _workspaceService.IsFrameContentPresent(_workspaceService.SelectedWorkspace.Id, WorkspaceFrameContentType.Chat);

        // Dont show notification if application is focused or chat panel is open. 
        if (applicationActivated || chatPanelOpen)
        {
            return;
        }

        _toastService.ShowChatMessageToast(_chatSession.PeerName, _chatSession.PeerJabberId, LocalizationResource.ChatFileTransferNotificationToast, suppressPopup: false);
    }

    private async Task PlaceCallAsync(string? phoneNumber)
    {
        // An empty or null argument falls back to the peer's primary number. If that is also
        // empty, no call is placed and nothing is tracked.
        phoneNumber = string.IsNullOrEmpty(phoneNumber) ? EntityStatus!.PrimaryPhoneNumber : phoneNumber;

        if (string.IsNullOrEmpty(phoneNumber))
        {
            return;
        }

        // The metric is recorded only once a number is known, just before the call is placed.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "Chat");

        // The number is passed as a peer-sourced number, with empty strings for the second
        // argument and the routing key.
        await _phoneService.PlaceCallWithPhoneAsync(phoneNumber, string.Empty, PhoneNumberSource.Peer, eventRoutingKey: string.Empty);
    }

    private void SendEmail()
    {
        // Runs only when enabled, and the command is enabled only when EntityStatus holds a
        // non-empty email, so the address here is never empty.
        ProcessUtils.OpenEmail(EntityStatus!.Email, string.Empty, string.Empty);
    }

    private void ShowRelatedChat()
    {
        // Uses the peer's chat id both to build the conversation and as the dialog key. The
        // localized error text is handed to the dialog service together with the view model.
        var chatId = _chatSession.PeerJabberId;

        // The conversation view model is created asynchronously. The dialog is shown from the
        // continuation, so this method returns before the dialog appears.
        _chatConversationFactory.CreateAsync(chatId)
            .Await(chatConversationViewModel => _dialogService.Show(chatConversationViewModel, chatId, LocalizationResource.ErrorChatSessionCouldNotBeOpened), false);
    }

    private void HideChatSession()
    {
        // Only asks the session to hide itself. IsHidden changes later through the session's
        // IsHiddenChanged stream.
        _chatSession.HideChatSession();
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls release resources only once. The base Dispose
        // still runs on every call.
        if (!_disposed)
        {
            if (disposing)
            {
                // Null-conditional calls are needed because each constructor leaves some
                // subscriptions unassigned.
                _subjectSubscribe?.Dispose();
                _chatMessagesSubscribe?.Dispose();
                _incomingFileTransfersSubscribe?.Dispose();
                _outgoingFileTransfersSubscribe?.Dispose();
                _lastChatMessageSubscribe?.Dispose();
                _hasNewMessagesSubscribe?.Dispose();
                _hasPeerNameChangedSubscribe?.Dispose();
                _isHiddenSubscribe?.Dispose();
                CommandPlaceCall?.Dispose();
                CommandSendEmail?.Dispose();
                CommandHideChatSession?.Dispose();
                EntityStatus?.Dispose();
                // Clearing EntityStatus raises a property change, so bound views drop the disposed
                // status object.
                EntityStatus = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
