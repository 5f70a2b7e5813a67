/*
 * Builds the chat widget's lists from the chat service with DynamicData. Peer-to-peer and
 * multi-user sessions are merged into one list of field view models, which is filtered by hidden
 * state and a typed term, sorted newest message first and bound on the UI scheduler. Search terms
 * from the attached filter view model start a message search whose results fill a second bound
 * list. The selected field gets its own content view model, and the previous one is disposed when
 * the selection changes. All subscriptions live in one composite disposable that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Chat;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.Chat;

/// <summary>
/// The chat widget: the chat sessions (peer-to-peer and multi-user), the content of the selected one and the message search.
/// </summary>
public class ChatViewModel : WidgetViewModel, IContentFilter<ChatFilterViewModel>
{
    private readonly CompositeDisposable _cleanUp = [];
    private readonly IChatService _chatService;
    private readonly IDialogService _dialogService;
    private readonly ReadOnlyObservableCollection<ChatSessionFieldViewModel> _chatSessionFieldViewModels;
    private readonly ReadOnlyObservableCollection<ChatSearchResultViewModel> _chatSearchResults;
    private bool _disposed;

    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonChat,
        IconName = "chat.svg",
        ImageCategory = ImageCategory.Chat,
        WorkspaceFrameContentType = WorkspaceFrameContentType.Chat,
        AttachableGroup = AttachableGroup.Chat,
        AttachableType = AttachableType.SingleAttach,
        WorkspaceFrameContentFilterType = typeof(ChatWorkspaceFrameContentFilter),
        DefaultHeight = 10,
        DefaultWidth = 12,
        MinimalHeight = 6,
        MinimalWidth = 8
    };

    public ChatViewModel(IChatService? chatService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "Chat");
        _chatService = chatService.EnsureService();
        _dialogService = dialogService.EnsureService();

        // The filter is rebuilt only after the term has been still for 150 ms, so typing does not
        // refilter on every key. The initial null term gives a filter that passes every session
        // that is not hidden.
        var chatSessionsFilter = this.WhenAnyValue(x => x.FilterChatSessionsTerm)
            .Throttle(TimeSpan.FromMilliseconds(150), scheduler ?? RxApp.TaskpoolScheduler)
            .Select(CreateChatSessionFilter);

        // Peer-to-peer view models are created asynchronously. The key is dropped so this list can
        // be merged with the multi-user list.
        var peerToPeerChatSessions = _chatService.ConnectPeer2PeerChatSessions()
            .TransformAsync(peer2PeerChatSession => ChatSessionFieldViewModel.CreateAsync(peer2PeerChatSession))
            .RemoveKey();

        var multiUserChatSessions = _chatService.ConnectMultiUserChatSessions()
            .Transform(multiUserChatSession => new ChatSessionFieldViewModel(multiUserChatSession));

        // AutoRefresh re-runs filter and sort when a session is hidden or gets a new last message.
        // Sessions without a message sort last through DateTime.MinValue. A change set of more
        // than 25 items resets the bound collection instead of replaying each change. DisposeMany
        // disposes the view models that leave the list.
        peerToPeerChatSessions.Or(multiUserChatSessions)
            .AutoRefresh(chatSessionFieldViewModel => chatSessionFieldViewModel.IsHidden)
            .AutoRefresh(chatSessionFieldViewModel => chatSessionFieldViewModel.LastChatMessage)
            .Filter(chatSessionsFilter)
            .Sort(SortExpressionComparer<ChatSessionFieldViewModel>.Descending(chatSessionFieldViewModel => chatSessionFieldViewModel.LastChatMessage?.Timestamp ?? DateTime.MinValue))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _chatSessionFieldViewModels, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in chat sessions observable pipeline")
            .DisposeWith(_cleanUp);

        // Results appear after SearchMessages runs. They are bound as they arrive, without sorting
        // or filtering here.
        _chatService.ConnectSearchResults()
            .Transform(chatMessageCollection => new ChatSearchResultViewModel(chatMessageCollection))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _chatSearchResults, 25)
            .SubscribeWithErrorLogging(Logger, "Error in chat search results observable pipeline")
            .DisposeWith(_cleanUp);

        // Switch follows only the current filter view model and drops the events of a replaced
        // one. Publish with RefCount shares that one subscription between the two pipelines below.
        var chatFilters = this.WhenAnyValue(x => x.FilterViewModel)
            .WhereNotNull()
            .Select(filterViewModel => filterViewModel.FilterChanged)
            .Switch()
            .Publish()
            .RefCount();

        // A non-empty search term turns IsSearching on, and an empty one turns it off again.
        chatFilters
            .Select(chatFilter => !string.IsNullOrEmpty(chatFilter.SearchTerm))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(isSearching => IsSearching = isSearching)
            .DisposeWith(_cleanUp);

        // the session mode searches the selected session, all sessions otherwise
        chatFilters
            .Where(chatFilter => !string.IsNullOrEmpty(chatFilter.SearchTerm))
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .SubscribeWithErrorLogging(Logger, "Error while searching chat messages", chatFilter => _chatService.SearchMessages(
                chatFilter.ChatSearchMode == ChatSearchMode.Session ? SelectedChatSessionFieldViewModel?.ChatSession : null, chatFilter.SearchTerm))
            .DisposeWith(_cleanUp);

        // A null selection gives a null content view model.
        this.WhenAnyValue(x => x.SelectedChatSessionFieldViewModel)
            .Select(chatSessionFieldViewModel => chatSessionFieldViewModel is null ? null : new ChatSessionContentViewModel(chatSessionFieldViewModel))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(chatSessionContentViewModel =>
            {
                // The old content view model is disposed before it is replaced, because this view
                // model creates it and owns it.
                SelectedChatSessionContentViewModel?.Dispose();
                SelectedChatSessionContentViewModel = chatSessionContentViewModel;
            })
            .DisposeWith(_cleanUp);

        CommandOpenAddChatSessionDialog = ReactiveCommand.Create(OpenAddChatSessionDialog);
        CommandSetAllMessagesSeen = ReactiveCommand.Create(SetAllMessagesSeen);
    }

    public ReadOnlyObservableCollection<ChatSessionFieldViewModel> ChatSessionFieldViewModels => _chatSessionFieldViewModels;

    public ReadOnlyObservableCollection<ChatSearchResultViewModel> ChatSearchResults => _chatSearchResults;

    [Reactive] public ChatSessionFieldViewModel? SelectedChatSessionFieldViewModel { get; set; }

    [Reactive] public ChatSessionContentViewModel? SelectedChatSessionContentViewModel { get; private set; }

    [Reactive] public string? FilterChatSessionsTerm { get; set; }

    [Reactive] public bool IsSearching { get; private set; }

    [Reactive] public ChatFilterViewModel? FilterViewModel { get; set; }

    ContentFilterViewModel? IContentFilter.FilterViewModel
    {
        get => FilterViewModel;
        set => FilterViewModel = (ChatFilterViewModel?)value;
    }

    public ReactiveCommand<Unit, Unit> CommandOpenAddChatSessionDialog { get; }

    public ReactiveCommand<Unit, Unit> CommandSetAllMessagesSeen { get; }

    /// <summary>
    /// Hidden sessions never pass. An empty term passes every other session. Otherwise the subject
    /// must contain the term ignoring case, so "tea" matches "Team", and a session without a
    /// subject fails.
    /// </summary>
    private static Func<ChatSessionFieldViewModel, bool> CreateChatSessionFilter(string? filterChatSessionsTerm)
    {
        return chatSessionFieldViewModel => !chatSessionFieldViewModel.IsHidden
                                            && (string.IsNullOrEmpty(filterChatSessionsTerm)
                                                || (chatSessionFieldViewModel.Subject?.Contains(filterChatSessionsTerm, StringComparison.OrdinalIgnoreCase) ?? false));
    }

    private void OpenAddChatSessionDialog()
    {
        _dialogService.Show(new AddChatSessionViewModel(), nameof(AddChatSessionViewModel));
    }

    private void SetAllMessagesSeen()
    {
        // Only sessions in the bound list, which are the visible ones matching the current filter,
        // are marked seen.
        foreach (var chatSessionFieldViewModel in _chatSessionFieldViewModels.Where(chatSessionFieldViewModel => chatSessionFieldViewModel.HasNewMessages))
        {
            chatSessionFieldViewModel.ChatSession.SetAllMessagesSeen();
        }
    }

    /// <summary>
    /// The subscriptions are disposed before the selected content view model, so the selection
    /// pipeline can no longer replace it afterwards. The flag stops the second disposal, but the
    /// base is called on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                SelectedChatSessionContentViewModel?.Dispose();
                CommandOpenAddChatSessionDialog.Dispose();
                CommandSetAllMessagesSeen.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
