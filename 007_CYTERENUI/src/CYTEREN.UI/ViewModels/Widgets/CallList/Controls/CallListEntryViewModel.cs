/*
 * View model for one call-journal row: it wraps the journal entry in a proxy and computes the
 * call-state icon and text once. It also builds reactive properties for the contact's presence
 * status and for two permissions. Those permission flags, together with the proxy's jabber id,
 * group-call flag and user id, decide when the chat and create-contact commands can run. The other
 * commands act on the entry's phone number or id through injected or locator-resolved services. A
 * live, filtered collection of call-response web views feeds a browser submenu, and every
 * subscription is collected for a single teardown in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using Splat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using System.Reactive;
using System.Reactive.Concurrency;
using CYTEREN.Localization;
using System.Threading.Tasks;
using System.Windows.Media;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Services.Workspaces.Models;
using NLog;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.CallList.Controls;

public class CallListEntryViewModel : DisposableReactiveObject
{
    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private bool _disposed;
    /// <summary>
    /// Holds every subscription made in the constructor, so that one Dispose call ends all of them
    /// before the owned objects are released.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ICallListService _callListService;
    private readonly IPhoneService _phoneService;
    private readonly IEntityDetailsFactory _entityDetailsFactory;
    private readonly IChatConversationFactory _chatConversationFactory;
    private readonly IWebViewService _webViewService;
    private readonly IWorkspaceService _workspaceService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Filled by the status pipeline in the constructor; stays null when the call-list status
    /// setting is off.
    /// </summary>
    [ObservableAsProperty]
    public EntityStatusViewModel? EntityStatusViewModel { get; }

    [ObservableAsProperty]
    public bool IsInstantMessagingGranted { get; }

    [ObservableAsProperty]
    public bool IsAddressBookGranted { get; }

    public JournalEntryProxy? EntryProxy { get; }

    public ImageSource? CallStateImage { get; }

    public string? CallState { get; }

    /// <summary>
    /// A delegate rather than a fixed list, so each call builds fresh entries from the current set
    /// of call-response web views.
    /// </summary>
    public Func<List<ContextMenuEntry>>? ContextMenuEntries { get; }

    public ReactiveCommand<Unit, Unit>? CommandPlaceCall { get; }

    public ReactiveCommand<Unit, Unit>? CommandShowChat { get; }

    public ReactiveCommand<Unit, Unit>? CommandSendCallMemoAsEmail { get; }

    public ReactiveCommand<Unit, Unit>? CommandCopyNumber { get; }

    public ReactiveCommand<Unit, Unit>? CommandOpenCreateContactDialog { get; }

    public ReactiveCommand<WebView, Unit>? CommandExecuteBrowserAction { get; }

    public ReactiveCommand<Unit, Unit>? CommandDeleteEntry { get; }

    /// <summary>
    /// Any service left null is resolved from the Splat locator. The scheduler parameter replaces
    /// the main-thread scheduler for every observed property.
    /// </summary>
    public CallListEntryViewModel(
        OneHubJournalEntry journalEntry,
        ICallListService callListService,
        IOneHubMeService? oneHubMeService = null,
        IPhoneService? phoneService = null,
        IEntityDetailsFactory? entityDetailsFactory = null,
        IChatConversationFactory? chatConversationFactory = null,
        IWebViewService? webViewService = null,
        IWorkspaceService? workspaceService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
    {
        _callListService = callListService;
        // Kept only as a local, which the permission pipelines and the canShowChat lambda capture.
        oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>()!;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        _entityDetailsFactory = entityDetailsFactory ?? Locator.Current.GetService<IEntityDetailsFactory>()!;
        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>()!;
        _webViewService = webViewService ?? Locator.Current.GetService<IWebViewService>()!;
        _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        EntryProxy = new JournalEntryProxy(journalEntry);
        // Any direction other than INBOUND is passed as not inbound, both for the image and for
        // the text.
        CallStateImage = CallListUtils.GetCallStateImage(journalEntry.AnswerType, journalEntry.CallDirection == OneHubCallDirection.INBOUND);
        CallState = CallListUtils.GetCallStateText(journalEntry.AnswerType, journalEntry.CallDirection == OneHubCallDirection.INBOUND);
        // EntryProxy is assigned once before this pipeline is built, so it emits a single time and
        // the setting is read only then. An ObjectDisposedException from the async lookup ends the
        // stream quietly instead of faulting the property.
        this.WhenAnyValue(x => x.EntryProxy)
            .WhereNotNull()
            .Where(_ => SettingsManager.Settings.ShowCallListStatus)
            .SelectMany(async entryProxy => await CreateEntityStatusViewModelAsync(entryProxy))
            .Catch<EntityStatusViewModel, ObjectDisposedException>(_ => Observable.Empty<EntityStatusViewModel>())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.EntityStatusViewModel)!
            .DisposeWith(_cleanUp);
        // AutoRefresh re-runs the filter when ShowInCallMenu changes. Bind keeps
        // webViewCallResponses, which the menu delegate captures, in step with the matching web
        // views. The empty Subscribe is what activates the chain.
        _webViewService.Connect()
            .AutoRefresh(x => ((WebViewUrl)x).ShowInCallMenu)
            .Filter(x => x.WebViewType == WebViewType.CallResponse && x is WebViewUrl { ShowInCallMenu: true })
            .Bind(out ReadOnlyObservableCollection<WebView> webViewCallResponses)
            .Subscribe()
            .DisposeWith(_cleanUp);
        // StartWith sits after ObserveOn, so the current grant is pushed at once on subscription.
        // The property therefore has a real value before any change event arrives.
        oneHubMeService.PermissionChanged
            .Where(permission => permission.Name == "instant_messaging")
            .Select(permission => permission.Granted)
            .Catch<bool, ObjectDisposedException>(_ => Observable.Empty<bool>())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith([oneHubMeService.IsPermissionGranted("instant_messaging")])
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted)
            .DisposeWith(_cleanUp);
        // Same shape as the messaging pipeline, for the address-book permission.
        oneHubMeService.PermissionChanged
            .Where(permission => permission.Name == "addressbook")
            .Select(permission => permission.Granted)
            .Catch<bool, ObjectDisposedException>(_ => Observable.Empty<bool>())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith([oneHubMeService.IsPermissionGranted("addressbook")])
            .ToPropertyEx(this, x => x.IsAddressBookGranted)
            .DisposeWith(_cleanUp);
        // Chat needs a non-empty jabber id, an entry that is not the signed-in user, a non-group
        // call and the messaging permission. IsUserMe is re-checked only when one of the three
        // watched values changes.
        var canShowChat = this.WhenAnyValue(
            x => x.EntryProxy!.JabberId,
            x => x.EntryProxy!.IsGroupCall,
            x => x.IsInstantMessagingGranted,
            (jabberId, isGroupCall, isInstantMessagingGranted) =>
                !string.IsNullOrEmpty(jabberId) && !oneHubMeService.IsUserMe(EntryProxy!.UserId) && !isGroupCall && isInstantMessagingGranted);
        // A contact can be created only for entries with no linked user id, and only while the
        // address-book permission is granted.
        var canCreateContact = this.WhenAnyValue(
            x => x.IsAddressBookGranted,
            x => x.EntryProxy!.UserId,
            (isAddressBookGranted, userId) => isAddressBookGranted && string.IsNullOrEmpty(userId));
        // Commands created without a can-execute observable stay enabled at all times.
        CommandPlaceCall = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        CommandShowChat = ReactiveCommand.Create(ShowRelatedChat, canShowChat);
        CommandSendCallMemoAsEmail = ReactiveCommand.Create(SendCallMemoAsEmail);
        CommandCopyNumber = ReactiveCommand.Create(CopyNumber);
        CommandOpenCreateContactDialog = ReactiveCommand.CreateFromTask(OpenCreateContactDialogAsync, canCreateContact);
        CommandExecuteBrowserAction = ReactiveCommand.Create<WebView>(ExecuteBrowserAction);
        CommandDeleteEntry = ReactiveCommand.CreateFromTask(DeleteEntryAsync);
        ContextMenuEntries = () =>
        {
            // The fixed entries come first, in this order. The browser and delete entries are
            // appended after them.
            List<ContextMenuEntry> contextMenuEntries =
            [
                new(LocalizationResource.CommonPlaceCall, ImageManager.GetImageUri("telephone.svg"), CommandPlaceCall),
                new(LocalizationResource.CommonSendChatMessage, ImageManager.GetImageUri("chat.svg", ImageCategory.Chat), CommandShowChat),
                new(LocalizationResource.CommonSendMemoViaEmail, ImageManager.GetImageUri("mail.svg"), CommandSendCallMemoAsEmail),
                new(LocalizationResource.CommonMenuItemCopyPhoneNumber, ImageManager.GetImageUri("copy.svg"), CommandCopyNumber),
                new(LocalizationResource.CommonAddContact, ImageManager.GetImageUri("contacts.svg"), CommandOpenCreateContactDialog)
            ];
            // Each submenu entry passes its own WebView as the command parameter. The top-level
            // browser entry carries no parameter, so ExecuteBrowserAction ignores it.
            contextMenuEntries.Add(new ContextMenuEntry(LocalizationResource.CommonBrowser, ImageManager.GetImageUri("browser.svg"),
                CommandExecuteBrowserAction,
                subEntries: webViewCallResponses.Select(webView =>
                    new ContextMenuEntry(webView.Title, null, CommandExecuteBrowserAction, webView))));
            contextMenuEntries.Add(new ContextMenuEntry(LocalizationResource.CommonDelete, ImageManager.GetImageUri("trash.svg"), CommandDeleteEntry));
            return contextMenuEntries;
        };
    }

    /// <summary>
    /// Entries with no user id get an Other-group status built from the phone number; all others
    /// are looked up as users.
    /// </summary>
    private async Task<EntityStatusViewModel> CreateEntityStatusViewModelAsync(JournalEntryProxy entryProxy) =>
        string.IsNullOrEmpty(entryProxy.UserId)
            ? new EntityStatusViewModel(EntityStatusGroup.Other, entryProxy.PhoneNumber)
            : await CreateUserStatusAsync(entryProxy.UserId);

    /// <summary>
    /// Dials the entry's number with empty extra strings and PhoneNumberSource.NONE.
    /// </summary>
    private async Task PlaceCallAsync() => await _phoneService.PlaceCallWithPhoneAsync(EntryProxy!.PhoneNumber, string.Empty, PhoneNumberSource.NONE, "");

    private void ShowRelatedChat()
    {
        // Repeats the jabber-id part of canShowChat, so a direct call with an empty id opens
        // nothing.
        string jabberId = EntryProxy!.JabberId;
        if (string.IsNullOrEmpty(jabberId))
        {
            return;
        }

        // The conversation is created asynchronously. The dialog service receives it along with
        // the jabber id and the localized error text for a failed session.
        _chatConversationFactory
            .CreateAsync(jabberId)
            .Await(chatConversationViewModel =>
                _dialogService.Show(chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened, null));
    }

    private void SendCallMemoAsEmail()
    {
        if (EntryProxy == null)
        {
            return;
        }

        var name = EntryProxy.Name;
        var phoneNumber = EntryProxy.PhoneNumber;
        // A name equal to the phone number counts as no name. For example, name "100" with number
        // "100" selects the short subject format.
        var hasName = !string.IsNullOrEmpty(name) && name != phoneNumber;
        // "f" is the .NET full date with short time pattern for the current culture.
        var timestamp = EntryProxy.Timestamp.ToString("f");
        // Any direction other than OUTBOUND uses the inbound formats.
        var format = EntryProxy.CallDirection == OneHubCallDirection.OUTBOUND
            ? hasName
                ? LocalizationResource.CallMemoEmailSubjectLongOutbound
                : LocalizationResource.CallMemoEmailSubjectOutbound
            : hasName
                ? LocalizationResource.CallMemoEmailSubjectLongInbound
                : LocalizationResource.CallMemoEmailSubjectInbound;
        // Long formats take name, number and timestamp as arguments, while short formats take only
        // number and timestamp.
        string subject = hasName
            ? string.Format(format, name, phoneNumber, timestamp)
            : string.Format(format, phoneNumber, timestamp);
        // The recipient is left empty, and the subject text is passed again as the body.
        ProcessUtils.OpenEmail(string.Empty, subject, subject);
    }

    /// <summary>
    /// Passes null when there is no entry proxy.
    /// </summary>
    private void CopyNumber() => ClipboardUtils.PutClipboardText(EntryProxy?.PhoneNumber);

    private async Task OpenCreateContactDialogAsync()
    {
        // A null result means no dialog is shown.
        var dialog = await AddressBookEditCardViewModel.Instance(EntryProxy?.Name, EntryProxy?.PhoneNumber, false);
        if (dialog == null)
        {
            return;
        }

        _dialogService.ShowDialog(dialog, nameof(AddressBookEditCardViewModel));
    }

    private void ExecuteBrowserAction(WebView webView)
    {
        // Covers both a null parameter and a web view without an id, such as the top-level browser
        // menu entry.
        if (string.IsNullOrEmpty(webView?.Id))
        {
            return;
        }

        if (EntryProxy == null)
        {
            return;
        }

        string webViewId = webView.Id;
        try
        {
            // If a workspace frame already shows this web view, the number is sent to that frame
            // as a content action, and no new call response is triggered.
            if (_workspaceService.IsFrameContentPresent(WorkspaceFrameContentType.WebViewUrl,
                    workspaceFrames => workspaceFrames.Any(workspaceFrame =>
                        ((WebViewWorkspaceFrameContentInfo)workspaceFrame.ContentInfo).WebViewId == webViewId)))
            {
                _workspaceService.RaiseContentAction(new CallResponseContentAction(webViewId, EntryProxy.PhoneNumber));
                return;
            }

            // Web views that are not WebViewUrl are not triggered here.
            if (webView is WebViewUrl webViewUrlCallResponse)
            {
                _webViewService.TriggerCallResponse(webViewUrlCallResponse, EntryProxy.PhoneNumber, true);
            }
        }
        catch (Exception exception)
        {
            // Failures are logged and not rethrown, so a broken browser action does not fault the
            // command.
            _logger.Error(exception);
        }
    }

    /// <summary>
    /// Removes the entry from the journal by its id through the call-list service.
    /// </summary>
    private async Task DeleteEntryAsync() => await _callListService.DeleteEntryAsync(EntryProxy!.Id);

    private async Task<EntityStatusViewModel> CreateUserStatusAsync(string userId)
    {
        // When no user details are found, a generic User-group status is returned instead of null.
        UserDetails? userDetails = await _entityDetailsFactory.CreateUserDetailsByUserIdAsync(userId);

        EntityStatusViewModel entityStatusViewModel = userDetails == null
            ? new EntityStatusViewModel(EntityStatusGroup.User)
            : new EntityStatusViewModel(userDetails);
        return entityStatusViewModel;
    }

    /// <summary>
    /// _disposed makes repeated calls release owned objects only once, while base.Dispose runs on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Subscriptions are disposed first, so no pipeline writes into the properties
                // while the owned objects below are being released.
                _cleanUp.Dispose();
                EntryProxy?.Dispose();
                EntityStatusViewModel?.Dispose();
                CommandPlaceCall?.Dispose();
                CommandShowChat?.Dispose();
                CommandSendCallMemoAsEmail?.Dispose();
                CommandCopyNumber?.Dispose();
                CommandOpenCreateContactDialog?.Dispose();
                CommandExecuteBrowserAction?.Dispose();
                CommandDeleteEntry?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
