/*
 * Backs a fixed-size overlapped dialog that shows one address book contact and lets the user call
 * it, email it, open its related chat or edit it. Callers build it through the async Instance
 * factory, which first looks up user details when the contact has a user id. The private
 * constructor then wires the services, a status view model and four commands. Each command's
 * availability follows the contact's data or the instant messaging permission. Editing goes
 * through the OpenEditMode interaction, so the view supplies the owner window and the dialog
 * service shows the edit card modally.
 */
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.User;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Controls;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System.Reactive.Concurrency;

namespace CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;

public class AddressBookCardViewModel : DialogViewModel
{
    private readonly IPhoneService _phoneService;
    private readonly IDialogService _dialogService;
    private readonly IChatConversationFactory _chatConversationFactory;
    private bool _disposed;
    /// <summary>
    /// Holds the disposal of the permission subscription so Dispose can release it.
    /// </summary>
    private readonly IDisposable _cleanUp;
    /// <summary>
    /// Passed unchanged to every edit card this dialog opens.
    /// </summary>
    private readonly List<OneHubContactFolder> _contactFolders;
    /// <summary>
    /// Holds the edit card created by the latest OpenEditModeCommand run so Dispose can release it.
    /// </summary>
    private AddressBookEditCardViewModel _addressBookEditCardViewModel;

    public override DialogType DialogType
    {
        get
        {
            return CYTEREN.UI.Services.Dialogs.Models.DialogType.OverlappedClose;
        }
    }
    /// <summary>
    /// Builds a new value on each read: 360 wide, at least 360 wide, 640 high.
    /// </summary>
    public override DialogProperties? DialogProperties
    {
        get
        {
            return new CYTEREN.UI.Services.Dialogs.Models.DialogProperties?(new DialogProperties()
            {
                Width = new double?(360.0),
                MinWidth = new double?(360.0),
                Height = new double?(640.0)
            });
        }
    }
    [ReactiveUI.Fody.Helpers.Reactive]
    public OneHubContact Contact { get; set; }
    [ReactiveUI.Fody.Helpers.ObservableAsProperty]
    public bool IsInstantMessagingGranted { get; }
    public EntityStatusViewModel EntityStatus { get; set; }
    public bool WasEdited { get; set; }
    public ReactiveCommand<string, Unit> PlaceCallCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowRelatedChatCommand { get; }
    public ReactiveCommand<string, Unit> SendEmailCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenEditModeCommand { get; }
    /// <summary>
    /// The view's handler receives a function that takes the owner window and returns the edit
    /// dialog's result, or null.
    /// </summary>
    public Interaction<Func<Window, bool?>, bool?> OpenEditMode { get; }

    /// <summary>
    /// Any service left null is resolved from the Splat locator, and a null scheduler falls back to
    /// the ReactiveUI main thread scheduler.
    /// </summary>
    private AddressBookCardViewModel(OneHubContact contact, List<OneHubContactFolder> contactFolders,
        UserDetails userDetails,
        IOneHubMeService oneHubMeService = null, IPhoneService phoneService = null,
        IDialogService dialogService = null,
        IChatConversationFactory chatConversationFactory = null,
        IScheduler scheduler = null)
    {
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>();
        oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>();
        Contact = contact;

        // With user details, the status follows that user. Otherwise it uses the address book
        // group keyed by the first phone number, which is null when the contact is null or has no
        // numbers.
        EntityStatus = userDetails is not null
            ? new EntityStatusViewModel(userDetails)
            : new EntityStatusViewModel(EntityStatusGroup.AddressBook, contact?.PhoneNumbers.FirstOrDefault());

        _contactFolders = contactFolders;

        // StartWith seeds the current grant state, so the property has a value before any change
        // event. After that, only events named instant_messaging update it, delivered on the
        // chosen scheduler.
        var permissionsChangedSubscribe = oneHubMeService.PermissionChanged
            .Where(x => x.Name == "instant_messaging")
            .Select(x => x.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith([oneHubMeService.IsPermissionGranted("instant_messaging")])
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted);

        var whenContactHasPhoneNumber = this.WhenAnyValue(x => x.Contact.DefaultPhoneNumber, phoneNumber => !string.IsNullOrEmpty(phoneNumber));
        // Chat is allowed only when the status has an id, that id is not the signed-in user, and
        // the permission is granted; opening your own card therefore keeps the command disabled.
        var whenEntityStatusAllowsInstantMessaging =
            this.WhenAnyValue(x => x.EntityStatus.Id, x => x.IsInstantMessagingGranted)
                .Select(values => !string.IsNullOrEmpty(values.Item1) &&
                    !oneHubMeService.IsUserMe(values.Item1) &&
                    values.Item2);
        var whenContactHasEmail = this.WhenAnyValue(x => x.Contact.DefaultEmailAddress, emailAddress => !string.IsNullOrEmpty(emailAddress));
        var whenContactIsEditable = this.WhenAnyValue(x => x.Contact.IsEditable);

        // Enablement checks only the default number, while the number actually dialed is the
        // command parameter.
        PlaceCallCommand = ReactiveCommand.CreateFromTask<string>(PlaceCallAsync, whenContactHasPhoneNumber);
        ShowRelatedChatCommand = ReactiveCommand.Create(ShowRelatedChat, whenEntityStatusAllowsInstantMessaging);
        SendEmailCommand = ReactiveCommand.Create<string>(SendEmail, whenContactHasEmail);
        OpenEditModeCommand = ReactiveCommand.CreateFromTask(OpenEditModeDialogAsync, whenContactIsEditable);
        OpenEditMode = new Interaction<Func<Window, bool?>, bool?>();

        _cleanUp = Disposable.Create(() =>
        {
            permissionsChangedSubscribe.Dispose();
        });
    }

    /// <summary>
    /// User details are awaited before construction, so the status view model is chosen once and
    /// never swapped.
    /// </summary>
    public static async Task<AddressBookCardViewModel> Instance(OneHubContact contact, List<OneHubContactFolder> contactFolders, IEntityDetailsFactory entityDetailsFactory = null, IScheduler scheduler = null)
    {
        entityDetailsFactory ??= Locator.Current.GetService<IEntityDetailsFactory>();

        var userDetails = await CreateUserPresenceAsync(contact, entityDetailsFactory);

        return new AddressBookCardViewModel(contact, contactFolders, userDetails, scheduler: scheduler);
    }

    /// <summary>
    /// Returns null without calling the factory when the contact or its user id is null or empty.
    /// </summary>
    private static async Task<UserDetails?> CreateUserPresenceAsync(OneHubContact contact, IEntityDetailsFactory entityDetailsFactory)
    {
        var userId = contact?.UserId;
        if (string.IsNullOrEmpty(userId))
        {
            return null;
        }

        return await entityDetailsFactory.CreateUserDetailsByUserIdAsync(userId);
    }

    private async Task PlaceCallAsync(string phoneNumber)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "AddressBook");
        await _phoneService.PlaceCallWithPhoneAsync(phoneNumber, string.Empty, PhoneNumberSource.AddressBook);
    }

    /// <summary>
    /// Does nothing without a jabber id. Otherwise it creates the conversation and shows it pinned
    /// top-left, passing the localized could-not-open message to the dialog service.
    /// </summary>
    private void ShowRelatedChat()
    {
        var jabberId = EntityStatus.JabberId;
        if (string.IsNullOrEmpty(jabberId))
        {
            return;
        }

        _chatConversationFactory.CreateAsync(jabberId).Await(
            chatConversationViewModel => _dialogService.Show(chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened, null, false, ScreenPosition.TopLeft));
    }

    private void SendEmail(string email)
    {
        ProcessUtils.OpenEmail(email);
    }

    /// <summary>
    /// A new edit card is created on each run and given this view model as its parent.
    /// </summary>
    private async Task OpenEditModeDialogAsync()
    {
        _addressBookEditCardViewModel = new(this, Contact, _contactFolders);
        await OpenEditMode.Handle((owner) =>
        {
            // Stays null unless the ShowDialog callback sets it before ShowDialog returns, because
            // it is read right afterwards.
            bool? dialogResult = default;
            _dialogService.ShowDialog(_addressBookEditCardViewModel, "AddressBookEditCardViewModel", b => dialogResult = b, owner, true);
            return dialogResult;
        });
    }

    /// <summary>
    /// The _disposed flag makes repeated calls harmless. Owned objects are released only when
    /// disposing is true, while the base implementation runs on every call.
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
                SendEmailCommand?.Dispose();
                OpenEditModeCommand?.Dispose();
                EntityStatus?.Dispose();
                Contact?.Dispose();
                _addressBookEditCardViewModel?.Dispose();

                // Clearing these makes later reads see null rather than disposed objects.
                EntityStatus = null;
                Contact = null;
                _addressBookEditCardViewModel = null;
            }

            _disposed = true;
        }

        // call base class implementation
        base.Dispose(disposing);
    }
}
