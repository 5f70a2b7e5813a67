/*
 * Serves as the base for list rows that hold a phone number and a user identity, and offers
 * commands to call the number, copy it to the clipboard and open a chat with the user. The
 * constructor takes any service it is not given from the Splat locator. It turns the
 * instant_messaging permission stream into IsInstantMessagingGranted and combines that property
 * with UserId to decide when the chat command is enabled. Subclasses supply PhoneNumber, and
 * Dispose releases the permission subscription and all three commands together.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Utils.Extensions;
using CYTEREN.Utils;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Widgets;

public abstract class ListEntryViewModel: DisposableReactiveObject
{
    private readonly IPhoneService _phoneService;
    private readonly IDialogService _dialogService;
    private readonly IChatConversationFactory _chatConversationFactory;
    private bool _disposed;
    private readonly IDisposable _cleanUp;
    
    /// <summary>
    /// Read each time a call is placed or the number is copied, so the subclass value at that
    /// moment is used.
    /// </summary>
    protected abstract string PhoneNumber { get; }
    
    [ObservableAsProperty] public bool IsInstantMessagingGranted { get; } = false;

    protected string UserId { get; }
    protected string JabberId { get; }
    
    public ReactiveCommand<Unit, Unit> PlaceCallCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyPhoneNumberCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowRelatedChatCommand { get; }

    
    protected ListEntryViewModel(string jabberId, string userId, bool isGroupCall,
        IOneHubMeService? oneHubMeService = null,
        IPhoneService? phoneService = null,
        IDialogService? dialogService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null)
    {
        oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>()!;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>()!;

        JabberId = jabberId;
        UserId = userId;

        // StartWith gives the property the current grant as soon as it subscribes, so it has a
        // real value before any change event arrives. Later events are filtered to the
        // instant_messaging permission and delivered on the given scheduler, or on the main thread
        // by default.
        var permissionsChangedSubscribe = oneHubMeService.PermissionChanged
            .Where(permission => permission.Name == "instant_messaging")
            .Select(permission => permission.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(oneHubMeService.IsPermissionGranted("instant_messaging"))
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted);

        var isPlaceCallPossible = this.WhenAnyValue(x => x.UserId, x => x.IsInstantMessagingGranted)
            .Select(values =>
            {
                // True only when all four conditions hold. For example, a non-group entry whose
                // UserId is "u1", which is not the signed-in user, with the permission granted
                // enables the chat command. An empty UserId or isGroupCall set to true disables
                // it.
                return !isGroupCall &&
                       !string.IsNullOrEmpty(values.Item1) && // userId is not empty
                       !oneHubMeService.IsUserMe(values.Item1) &&
                       values.Item2; // PERMISSION instant_messaging = true
            });
        
        // Only ShowRelatedChatCommand is gated by isPlaceCallPossible; the call and copy commands
        // have no canExecute condition.
        PlaceCallCommand = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        CopyPhoneNumberCommand = ReactiveCommand.Create(CopyPhoneNumber);
        ShowRelatedChatCommand = ReactiveCommand.Create(ShowRelatedChat, canExecute: isPlaceCallPossible);

        _cleanUp = Disposable.Create(() =>
        {
            permissionsChangedSubscribe.Dispose();
        });
    }
    
    private async Task PlaceCallAsync()
    {
        Tracking.TrackMetrics("PlaceCall", "ListEntry");
        await _phoneService.PlaceCallWithPhoneAsync(PhoneNumber, string.Empty, PhoneNumberSource.ContactList);
    }

    private void CopyPhoneNumber()
    {
        ClipboardUtils.PutClipboardText(PhoneNumber);
    }

    private void ShowRelatedChat()
    {
        var jabberId = JabberId; // can not dispatch property of object of param [Cyteren.UI.ViewModels.Widgets.Contacts.ContactWidgetContactListEntryViewModel] directly
        // The callback given to Await receives the created conversation view model. It opens that
        // view model in a dialog keyed by the jabber id, with a localized message for when the
        // session cannot be opened.
        _chatConversationFactory.CreateAsync(jabberId).Await(
            chatConversationViewModel =>
            {
                _dialogService.Show(chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened);
            }
        );
    }

    
    protected override void Dispose(bool disposing)
    {
        // The _disposed flag stops the subscription and commands from being disposed twice, while
        // base.Dispose still runs on every call.
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                PlaceCallCommand?.Dispose();
                CopyPhoneNumberCommand?.Dispose();
                ShowRelatedChatCommand?.Dispose();
            }
            
            _disposed = true;
        }
        
        base.Dispose(disposing);
    }
}
