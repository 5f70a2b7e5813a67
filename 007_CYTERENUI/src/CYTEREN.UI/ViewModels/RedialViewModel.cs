/*
 * Presents one call-journal entry as a redial row with three actions: calling the number back,
 * opening a chat with the other party and drafting a call memo email. Name, number and date are
 * copied from the journal entry proxy at construction. Chat availability tracks the
 * "instant_messaging" permission, seeded with its current state and updated from change events.
 * Disposing releases the permission subscription, the commands and the proxy.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels;

public class RedialViewModel : DisposableReactiveObject
{
    private readonly IPhoneService _phoneService;
    private readonly IDialogService _dialogService;
    private readonly IChatConversationFactory _chatConversationFactory;
    private bool _disposed;
    private readonly IDisposable _cleanUp;
    private JournalEntryProxy _journalEntryProxy;

    public RedialViewModel(JournalEntryProxy journalEntryProxy,
        IOneHubMeService? oneHubMeService = null,
        IPhoneService? phoneService = null,
        IDialogService? dialogService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null)
    {
        oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>()!;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>()!;
        _journalEntryProxy = journalEntryProxy;
        Name = journalEntryProxy.Name;
        Number = journalEntryProxy.PhoneNumber;
        // Keeps only the calendar date of the timestamp; the time of day is dropped.
        Date = journalEntryProxy.Timestamp.Date;

        // StartWith supplies the current grant, so IsInstantMessagingGranted has a value before
        // any change event; events for other permissions are ignored.
        var permissionsChangedSubscribe = oneHubMeService.PermissionChanged
            .Where(x => x.Name == "instant_messaging")
            .Select(x => x.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(oneHubMeService.IsPermissionGranted("instant_messaging"))
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted);

        // Enablement is read from the proxy's PhoneNumber, while PlaceCallAsync dials the Number
        // copied at construction.
        var placeCallCanExecute = this.WhenAnyValue(x => x._journalEntryProxy.PhoneNumber, phoneNumber => !string.IsNullOrEmpty(phoneNumber));
        // Chat is enabled only when the proxy's user id is set, is not the current user and
        // messaging is granted; any one failing disables the command.
        var showRelatedChatCanExecute = this.WhenAnyValue(
            x => x._journalEntryProxy.UserId,
            x => x.IsInstantMessagingGranted,
            (jabberId, isChatPermissionGranted) => !string.IsNullOrEmpty(jabberId) && !oneHubMeService!.IsUserMe(jabberId) && isChatPermissionGranted);
        PlaceCallCommand = ReactiveCommand.CreateFromTask(PlaceCallAsync, placeCallCanExecute);
        ShowRelatedChatCommand = ReactiveCommand.Create(ShowRelatedChat, showRelatedChatCanExecute);
        SendCallMemoAsEmailCommand = ReactiveCommand.Create(SendCallMemoAsEmail);

        // Wraps only the permission subscription; the commands and proxy are disposed separately
        // in Dispose.
        _cleanUp = Disposable.Create(() =>
        {
            permissionsChangedSubscribe.Dispose();
        });
    }

    public string Name { get; }

    public string Number { get; }

    [ObservableAsProperty]
    public bool IsInstantMessagingGranted { get; }

    public DateTime Date { get; set; }

    public ReactiveCommand<Unit, Unit> PlaceCallCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowRelatedChatCommand { get; }

    public ReactiveCommand<Unit, Unit> SendCallMemoAsEmailCommand { get; }

    /// <summary>
    /// Uses the proxy's JabberId and does nothing when it is empty; otherwise the conversation view
    /// model is created asynchronously and shown, passing a localized chat-session error message.
    /// </summary>
    private void ShowRelatedChat()
    {
        var jabberId = _journalEntryProxy.JabberId;
        if (string.IsNullOrEmpty(jabberId))
        {
            return;
        }
        _chatConversationFactory.CreateAsync(jabberId).Await(chatConversationViewModel =>
        {
            _dialogService.Show(chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened);
        });
    }

    private async Task PlaceCallAsync()
    {
        // Repeats the enablement check for direct calls; an empty number returns without tracking
        // or dialling.
        if (string.IsNullOrEmpty(Number))
        {
            return;
        }
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "Redial");
        await _phoneService.PlaceCallWithPhoneAsync(Number, string.Empty, PhoneNumberSource.Journal);
    }

    private void SendCallMemoAsEmail()
    {
        // A name counts only if it is non-empty and differs from the number; for example, Name
        // equal to Number selects a short template.
        var isNameSet = !string.IsNullOrEmpty(Name) && Name != Number;
        // Holds the call timestamp in the "f" pattern (full date with short time), not a length of
        // time.
        var callDuration = _journalEntryProxy.Timestamp.ToString("f");
        // Outbound calls use the outbound templates; every other direction falls through to the
        // inbound ones.
        var emailMessage = _journalEntryProxy.CallDirection == OneHubCallDirection.Outbound ?
            isNameSet ? LocalizationResource.CallMemoEmailSubjectLongOutbound : LocalizationResource.CallMemoEmailSubjectOutbound :
            isNameSet ? LocalizationResource.CallMemoEmailSubjectLongInbound : LocalizationResource.CallMemoEmailSubjectInbound;
        // Long templates take name, number and time as {0}, {1}, {2}; short ones take number and
        // time as {0}, {1}.
        var emailSubject = isNameSet ? string.Format(emailMessage, Name, Number, callDuration) : string.Format(emailMessage, Number, callDuration);
        ProcessUtils.OpenEmail(string.Empty, emailSubject, emailSubject);
    }

    /// <summary>
    /// The proxy is disposed here and nulled, so this view model owns its lifetime.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                PlaceCallCommand?.Dispose();
                ShowRelatedChatCommand?.Dispose();
                SendCallMemoAsEmailCommand?.Dispose();
                _journalEntryProxy?.Dispose();
                _journalEntryProxy = null!;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
