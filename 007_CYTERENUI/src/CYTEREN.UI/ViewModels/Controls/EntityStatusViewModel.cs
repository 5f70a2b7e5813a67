/*
 * Presents one entry (a user, a group, or an entry built only from a phone number and name) with
 * its name, initials, avatar, presence images, running call duration, redirects and commands for
 * calling, chatting, emailing and grabbing a ringing call. The user and group constructors wire
 * reactive pipelines from an OneHubPresenceStateProxy and service events into properties, each
 * marshalled onto the injected scheduler or the main thread and collected in _cleanUp. Changes of
 * TelephonyDetail drive the call duration timer, and results of CommandSetTelephonyDetail and
 * CommandSetRedirects flow back into TelephonyDetail and Redirections. Dispose unsubscribes
 * presence, then tears down subscriptions, commands and the proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Services.Avatars.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.UI.Utils;

namespace CYTEREN.UI.ViewModels.Controls;

public class EntityStatusViewModel : DisposableReactiveObject
{
    /// <summary>
    /// Makes Dispose do its cleanup only once, even when it is called repeatedly.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Owns every subscription and ToPropertyEx helper created by the user and group constructors;
    /// the phone-number constructor adds nothing to it.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

    /// <summary>
    /// Only these two services are set by all three constructors; the others stay null unless the
    /// user constructor (or, for the presence service, the group constructor) assigns them.
    /// </summary>
    private readonly IPhoneService      _phoneService;
    private readonly IOneHubMeService   _oneHubMeService;

    /// <summary>
    /// Used only by the avatar download in GetAvatarWithUserIdAsync, which is reached only from the
    /// user constructor's pipeline.
    /// </summary>
    private readonly IOneHubUserService     _oneHubUserService;
    private readonly IOneHubPresenceService _oneHubPresenceService;

    /// <summary>
    /// The dialog service, avatar service and chat factory are assigned only in the user
    /// constructor, the only one whose chat command and avatar pipeline call into them.
    /// </summary>
    private readonly IDialogService         _dialogService;
    private readonly IAvatarService         _avatarService;

    private readonly IChatConversationFactory _chatConversationFactory;
    
    /// <summary>
    /// Re-evaluated on each read, but Group never changes after construction. Persistent and
    /// temporary multiuser chats get their own bubble icons; every other group falls back to the
    /// generic avatar.
    /// </summary>
    public ImageSource DefaultAvatar => Group switch
    {
        EntityStatusGroup.MultiuserChatPersistent => ImageManager.GetImageSource("multiuser_chat_bubble.svg",           ImageCategory.Chat),
        EntityStatusGroup.MultiuserChat           => ImageManager.GetImageSource("temporary_multiuser_chat_bubble.svg", ImageCategory.Chat),
        _                                        => ImageManager.GetAvatarImageSource()
    };

    /// <summary>
    /// Gets the presence state proxy that is able to dynamically detect telephony / chat state changes
    /// and triggers the update of the telephony and chat image.
    /// </summary>
    public OneHubPresenceStateProxy? PresenceStateProxy { get; private set; }
    
    /// <summary>
    /// Taken from the argument in the phone-number constructor; the user constructor sets User, the
    /// group constructor sets Group. It later selects the grab-call path and the presence target.
    /// </summary>
    public EntityStatusGroup Group { get; }
    
    public string? Name { get; }
    /// <summary>
    /// Set by the user and group constructors only; the phone-number constructor leaves it null.
    /// </summary>
    public string? NameInitials { get; }
    
    /// <summary>
    /// Id is set by the user and group constructors and is the key for grab-call, telephony detail
    /// and redirect requests.
    /// </summary>
    public string? Id { get; }
    public string? JabberId { get; }

    /// <summary>
    /// Reset to zero on every TelephonyDetail change and then overwritten each second while a
    /// qualifying established call is being timed.
    /// </summary>
    [Reactive] public TimeSpan              CallDuration    { get; set; }
    /// <summary>
    /// Cleared whenever the telephony state changes and filled by non-null results of
    /// CommandSetTelephonyDetail.
    /// </summary>
    [Reactive] public OneHubTelephonyDetail TelephonyDetail { get; set; }

    /// <summary>
    /// Holds only enabled redirects; disabled ones are removed by FilterDisabledRedirects before
    /// assignment.
    /// </summary>
    [Reactive] public List<OneHubRedirect> Redirections { get; set; }
    
    /// <summary>
    /// Fax numbers are filtered out wherever this list is assigned.
    /// </summary>
    [Reactive] public List<OneHubPhoneNumber> PhoneNumbers { get; set; }
    [Reactive] public HashSet<string>         EmailAddresses { get; set; }

    
    /// <summary>
    /// Its emptiness gates both call commands through WhenAnyValue, so setting it at any time
    /// re-enables or disables them.
    /// </summary>
    [Reactive] public string PrimaryPhoneNumber { get; set; }
    [Reactive] public string Email              { get; set; }
    
    /// <summary>
    /// Only the user constructor binds Avatar; for other entries it keeps its default and the view
    /// has DefaultAvatar to fall back on.
    /// </summary>
    [ObservableAsProperty] public ImageSource               Avatar               { get; } = null!;
    [ObservableAsProperty] public ImageSource               TelephonyStateImage  { get; } = null!;
    [ObservableAsProperty] public ImageSource               ChatPresenceImage    { get; } = null!;
    [ObservableAsProperty] public string                    ChatPresenceText     { get; } = null!;

    [ObservableAsProperty] public bool                      IsUnavailable                { get; }
    [ObservableAsProperty] public bool                      IsRinging                    { get; }
    /// <summary>
    /// Combines the live permission stream with the value read at construction.
    /// </summary>
    [ObservableAsProperty] public bool                      IsInstantMessagingGranted    { get; }

    /// <summary>
    /// Builds a fresh menu on each invocation, awaiting the current phone list each time; null in
    /// the phone-number constructor.
    /// </summary>
    public Func<Task<List<ContextMenuEntry>>>? ContextMenuEntries { get; set; }

    public ReactiveCommand<Unit, Unit>                                     PlacePrimaryCallCommand { get; }
    public ReactiveCommand<(string number, string phoneId), Unit>          PlaceCallWithPhoneCommand { get; }

    public ReactiveCommand<Unit, Unit>                                     ShowRelatedChatCommand { get; }
    public ReactiveCommand<string, Unit>                                   SendEmailCommand { get; }
    public ReactiveCommand<Unit, Unit>                                     GrabCallCommand { get; }
    /// <summary>
    /// These two commands are created only by the user and group constructors, which is why Dispose
    /// uses null-conditional calls on them.
    /// </summary>
    public ReactiveCommand<Unit, OneHubTelephonyDetail>                    CommandSetTelephonyDetail { get; }
    public ReactiveCommand<Unit, List<OneHubRedirect>>                     CommandSetRedirects { get; }

    /// <summary>
    /// The phone-number and name parameters are optional, and missing services are resolved from
    /// the Splat locator. No subscriptions are made, so chat and grab are empty commands and the
    /// telephony, redirect and context-menu members stay null.
    /// </summary>
    public EntityStatusViewModel(EntityStatusGroup group, string phoneNumber = null, string name = null,
        IPhoneService? phoneService = null, IOneHubMeService? oneHubMeService = null)
    {
        _phoneService       = phoneService    ?? Locator.Current.GetService<IPhoneService>()!;
        _oneHubMeService    = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>()!;
        
        Group               = group;
        PrimaryPhoneNumber  = phoneNumber;
        Name                = name;
        
        // WhenAnyValue emits the current value first, so a null number given at construction
        // leaves the call commands disabled until PrimaryPhoneNumber is set.
        var observable_validPrimaryPhoneNumber          = this.WhenAnyValue(x => x.PrimaryPhoneNumber).Select(primaryPhoneNumber => !string.IsNullOrEmpty(primaryPhoneNumber));
        var observable_validEmail                       = this.WhenAnyValue(x => x.Email)             .Select(email              => !string.IsNullOrEmpty(email            ));
        
        // The lambda reads PrimaryPhoneNumber at execution time, not the value captured at
        // construction.
        this.PlacePrimaryCallCommand    = ReactiveCommand.CreateFromTask(() => PlaceCallAsync(this.PrimaryPhoneNumber), observable_validPrimaryPhoneNumber);
        // Gated on the primary number even though it dials the number passed in the tuple.
        this.PlaceCallWithPhoneCommand  = ReactiveCommand.CreateFromTask<(string number, string phoneId)>(PlaceCallWithPhoneAsync, observable_validPrimaryPhoneNumber);

        this.ShowRelatedChatCommand     = CommandUtils.CreateEmptyCommand();
        this.SendEmailCommand           = ReactiveCommand.Create<string>(SendEmail, observable_validEmail);
        this.GrabCallCommand            = CommandUtils.CreateEmptyCommand();
    }
    
    /// <summary>
    /// Every service parameter is optional and falls back to the Splat locator, and the scheduler
    /// parameter replaces both the main-thread and task-pool schedulers when given.
    /// </summary>
    public EntityStatusViewModel(UserDetails userDetails,
        IPhoneService?                  phoneService            = null,
        IOneHubUserService?           oneHubUserService     = null,
        IOneHubPresenceService?   oneHubPresenceService = null,
        IOneHubMeService?               oneHubMeService         = null, 
        IDialogService?                 dialogService           = null,
        IAvatarService?                 avatarService           = null,
        IChatConversationFactory?       chatConversationFactory = null,
        IScheduler?                     scheduler               = null)
    {
        _phoneService                   = phoneService            ?? Locator.Current.GetService<IPhoneService>()!;
        _oneHubUserService              = oneHubUserService     ?? Locator.Current.GetService<IOneHubUserService>()!;
        _oneHubPresenceService          = oneHubPresenceService ?? Locator.Current.GetService<IOneHubPresenceService>()!;
        _oneHubMeService                = oneHubMeService         ?? Locator.Current.GetService<IOneHubMeService>()!;
        
        _dialogService                  = dialogService           ?? Locator.Current.GetService<IDialogService>()!;
        _avatarService                  = avatarService           ?? Locator.Current.GetService<IAvatarService>()!;
        
        _chatConversationFactory        = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>()!;

        // Created before any pipeline below, because they observe
        // PresenceStateProxy.TelephonyState, ChatState and DoNotDisturb through WhenAnyValue.
        PresenceStateProxy              = new OneHubPresenceStateProxy(userDetails.PresenceState);
        
        Group                           = EntityStatusGroup.User;
        // Initial list; later updates from PhoneNumbersChanged apply the same fax filter.
        PhoneNumbers                    = userDetails.PhoneNumbers.Where(phoneNumber => !phoneNumber.IsFax).ToList();
        EmailAddresses                  = userDetails.EmailAddresses;
        // A user without an internal number gets a null PrimaryPhoneNumber, which disables both
        // call commands.
        PrimaryPhoneNumber              = userDetails.InternalPhoneNumber?.ResolvedNumber;
        Email                           = userDetails.EmailAddress;
        Name                            = userDetails.Name;
        // Example: "anna" and "berg" give "AB"; GetNameInitials handles empty or null parts.
        NameInitials                    = GetNameInitials(userDetails.User.FirstName, userDetails.User.LastName);
        Id                              = userDetails.Id;
        JabberId                        = userDetails.ChatId;
        
        // Drops a detail that belonged to the previous state; DistinctUntilChanged keeps repeated
        // identical states from clearing it, and the initial emission clears it once at start-up.
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => TelephonyDetail = null)
            .DisposeWith(_cleanUp);

        // Start a "call duration timer", if actual call state changed from OTHER to CALL.
        // If actual call state equals OTHER, then cancel timer and reset "call duration timer".
        void ResetCallDuration() => CallDuration = TimeSpan.Zero;

        // Every TelephonyDetail change first resets CallDuration to zero. Only an established,
        // non-suppressed detail starts a one-second interval, and Switch disposes the previous
        // interval when a new one arrives, so one timer runs at a time. Example: StartTimestamp
        // 10:00:00 and a tick at 10:00:05 give 00:00:05; the first tick comes after one second, so
        // the value stays zero until then.
        this.WhenAnyValue(x => x.TelephonyDetail)
            .Do(_ => ResetCallDuration())
            .WhereNotNull()
            .Where(telephonyDetail => telephonyDetail.CallState == OneHubCallState.Established && !telephonyDetail.Suppressed)
            .Select(telephonyDetail => Observable.Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
                .Select(_ => DateTime.Now - telephonyDetail.StartTimestamp))
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(callDuration => CallDuration = callDuration)
            .DisposeWith(_cleanUp);

        // Loads any avatar with unique hash id from server and sets it onto the avatar target
        userDetails.User.AvatarChanged
            .DistinctUntilChanged()
            .SelectMany(avatarHash => GetAvatarWithUserIdAsync(userDetails.Id, avatarHash))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Avatar)
            .DisposeWith(_cleanUp);
        
        // Receives phone numbers from a call broadcast action packet
        // and updates the telephone buttons depending on the phone numbers.
        userDetails.User.PhoneNumbersChanged
            .DistinctUntilChanged()
            .Select(phoneNumbers => phoneNumbers.Where(phoneNumber => !phoneNumber.IsFax).ToList())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(phoneNumbers => PhoneNumbers = phoneNumbers)
            .DisposeWith(_cleanUp);

        // Updates the chat presence image as soon as the chat presence state changes
        this.WhenAnyValue(x => x.PresenceStateProxy.ChatState)
            .Select(chatPresence => StatusUtils.GetChatPresenceImage(chatPresence))
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.ChatPresenceImage)
            .DisposeWith(_cleanUp);

        // Mapping to text happens before DistinctUntilChanged, so two chat states with the same
        // text raise no change.
        this.WhenAnyValue(x => x.PresenceStateProxy.ChatState)
            .Select(chatPresence => StatusUtils.GetChatPresenceText(chatPresence))
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.ChatPresenceText)
            .DisposeWith(_cleanUp);

        // Only events for the "instant_messaging" permission pass; the rest of PermissionChanged
        // is ignored.
        var observable_isInstantMessagingGranted = _oneHubMeService.PermissionChanged
            .Where(x => x.Name == "instant_messaging")
            .Select(x => x.Granted);
        
        // StartWith supplies the value read once at construction, so the property and the chat
        // command have a value before any permission event arrives.
        observable_isInstantMessagingGranted.StartWith(
                _oneHubMeService.IsPermissionGranted("instant_messaging"))
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted)
            .DisposeWith(_cleanUp);
        
        // Recomputed when either the telephony state or the do-not-disturb flag changes, since
        // both feed the image choice.
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState, x => x.PresenceStateProxy.DoNotDisturb)
            .Select(StatusUtils.GetTelephonyStateImage)
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.TelephonyStateImage)
            .DisposeWith(_cleanUp);

        // Specialized templates for user entity status
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .Select(telephonyUserState => telephonyUserState == OneHubTelephonyState.NotAvailable)
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsUnavailable)
            .DisposeWith(_cleanUp);

        // True only for Ringing; the view can use it together with IsUnavailable to pick a
        // template.
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .Select(telephonyUserState => telephonyUserState == OneHubTelephonyState.Ringing)
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsRinging)
            .DisposeWith(_cleanUp);

        // These gates are rebuilt here because this constructor assigns its own commands.
        var observable_validPrimaryPhoneNumber                   = this.WhenAnyValue(x => x.PrimaryPhoneNumber).Select(phoneNumber  => !string.IsNullOrEmpty(phoneNumber));
        // Chat needs both a non-empty JabberId and the instant messaging permission. JabberId is
        // get-only, so in practice only the permission toggles this gate.
        var observable_validPrimaryPhoneNumberAndInstantMessagin = this.WhenAnyValue(x => x.JabberId, x => x.IsInstantMessagingGranted).Select(values => !string.IsNullOrEmpty(values.Item1) && values.Item2);
        var observable_validEmail                                = this.WhenAnyValue(x => x.Email)                 .Select(email        => !string.IsNullOrEmpty(email));
        // Delay shifts every state by two seconds, including short ones. Example: Ringing at t=0
        // and Established at t=1 enable grabbing at t=2 and disable it again at t=3.
        var observable_validUserToSpeakWith                      = this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState).Delay(TimeSpan.FromSeconds(2)).Select(telephonyState => telephonyState == OneHubTelephonyState.Ringing).ObserveOn(scheduler ?? RxApp.MainThreadScheduler);

        this.PlacePrimaryCallCommand     = ReactiveCommand.CreateFromTask(() => PlaceCallAsync(PrimaryPhoneNumber), observable_validPrimaryPhoneNumber);
        this.PlaceCallWithPhoneCommand   = ReactiveCommand.CreateFromTask<(string number, string phoneId)>(PlaceCallWithPhoneAsync, observable_validPrimaryPhoneNumber);
        // ShowRelatedChat also returns early on an empty JabberId, which matches this gate.
        this.ShowRelatedChatCommand      = ReactiveCommand.Create(ShowRelatedChat, observable_validPrimaryPhoneNumberAndInstantMessagin);
        
        this.SendEmailCommand            = ReactiveCommand.Create<string>(SendEmail, observable_validEmail);
        // Grabbing is allowed only while the delayed state still reads Ringing.
        this.GrabCallCommand             = ReactiveCommand.CreateFromTask(GrabCallAsync, observable_validUserToSpeakWith);
        
        // No canExecute gate; the method itself returns null for states other than Established or
        // Ringing.
        this.CommandSetTelephonyDetail   = ReactiveCommand.CreateFromTask<OneHubTelephonyDetail>(GetTelephonyDetailsAsync);
        this.CommandSetRedirects         = ReactiveCommand.CreateFromTask<List<OneHubRedirect>>(GetRedirectsAsync);
        
        // The call entry awaits the per-number and per-phone submenu; the chat and email entries
        // follow it in that order.
        this.ContextMenuEntries = async () =>
        {
            var menuEntries = new List<ContextMenuEntry>();

            menuEntries.Add(new ContextMenuEntry    (LocalizationResource.CommonPlaceCall, ImageManager.GetImageUri("telephone.svg", ImageCategory.Common), 
                PlaceCallWithPhoneCommand, 
                null, await CreatePlaceCallContextMenuEntriesAsync()));
            
            menuEntries.Add(new ContextMenuEntry    (LocalizationResource.CommonSendChatMessage,  ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),    ShowRelatedChatCommand, null, null));
            // The submenu has one entry per address in EmailAddresses, each passing that address
            // to SendEmailCommand.
            menuEntries.Add(new ContextMenuEntry    (LocalizationResource.CommonSendEmail,        ImageManager.GetImageUri("mail.svg", ImageCategory.Common), SendEmailCommand,       null, CreateSendEmailContextMenuEntries()));
            
            return menuEntries;
        };

        // Null results are dropped, so this command never clears TelephonyDetail; clearing comes
        // from the telephony-state subscription.
        this.CommandSetTelephonyDetail
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(telephonyDetail => TelephonyDetail = telephonyDetail)
            .DisposeWith(_cleanUp);

        // Null results (no presence proxy) are dropped, and the rest are reduced to enabled
        // redirects before assignment.
        this.CommandSetRedirects
            .WhereNotNull()
            .Select(FilterDisabledRedirects)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(redirections => Redirections = redirections)
            .DisposeWith(_cleanUp);
    }
    
    /// <summary>
    /// Only the phone, presence and me services are set here; chat and email are empty commands,
    /// and no avatar or phone-number update streams are observed.
    /// </summary>
    public EntityStatusViewModel(GroupDetails groupDetails,
        IPhoneService?              phoneService        = null,
        IOneHubPresenceService? oneHubPresenceService = null,
        IOneHubMeService?           oneHubMeService     = null,
        IScheduler?                 scheduler           = null)
    {
        _phoneService                   = ValidateUtils.EnsureService(phoneService);
        _oneHubPresenceService          = ValidateUtils.EnsureService(oneHubPresenceService);
        _oneHubMeService                = ValidateUtils.EnsureService(oneHubMeService);

        Id                              = groupDetails.Id;
        PresenceStateProxy              = new OneHubPresenceStateProxy(groupDetails.PresenceState);
        Group                           = EntityStatusGroup.Group;
        // Group numbers are read once with faxes removed; nothing later updates them.
        PhoneNumbers                    = groupDetails.Group.PhoneNumbers.Where(phoneNumber => !phoneNumber.IsFax).ToList();
        PrimaryPhoneNumber              = groupDetails.Group.InternalPhoneNumber?.ResolvedNumber;
        Name                            = groupDetails.Group.Name;
        // The empty last name makes lastName[0] throw, so the fallback applies. Example: "sales"
        // gives "S".
        NameInitials                    = GetNameInitials(groupDetails.Group.Name, "");
        
        // Same clearing rule as for users, so a state change discards the old detail.
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .DistinctUntilChanged()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => TelephonyDetail = null)
            .DisposeWith(_cleanUp);

        // Start a "call duration timer", if actual call state changed from OTHER to CALL.
        // If actual call state equals OTHER, then cancel timer and reset "call duration timer".
        void ResetCallDuration() => CallDuration = TimeSpan.Zero;

        // Unlike the user pipeline, any established detail is timed here; the Suppressed flag is
        // not checked.
        this.WhenAnyValue(x => x.TelephonyDetail)
            .Do(_ => ResetCallDuration())
            .WhereNotNull()
            .Where(telephonyDetail => telephonyDetail.CallState == OneHubCallState.Established)
            .Select(telephonyDetail => Observable.Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
                .Select(_ => DateTime.Now - telephonyDetail.StartTimestamp))
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(callDuration => CallDuration = callDuration)
            .DisposeWith(_cleanUp);

        // Recomputed from the telephony state and do-not-disturb flag together.
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState, x => x.PresenceStateProxy.DoNotDisturb)
            .Select(StatusUtils.GetTelephonyStateImage)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.TelephonyStateImage)
            .DisposeWith(_cleanUp);
        
        // Specialized templates for user entity status
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .Select(telephonyUserState => telephonyUserState == OneHubTelephonyState.NotAvailable)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsUnavailable)
            .DisposeWith(_cleanUp);
        
        this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
            .Select(telephonyUserState => telephonyUserState == OneHubTelephonyState.Ringing)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsRinging)
            .DisposeWith(_cleanUp);
        
        var observable_validPrimaryPhoneNumber   = this.WhenAnyValue(x => x.PrimaryPhoneNumber).Select(phoneNumber => !string.IsNullOrEmpty(phoneNumber));
        // Same two-second delay as for users; GrabCallAsync grabs by group id because Group is
        // Group here.
        var observable_validUserToSpeakWith      = this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState).Delay(TimeSpan.FromSeconds(2)).Select(telephonyState => telephonyState == OneHubTelephonyState.Ringing).ObserveOn(scheduler ?? RxApp.MainThreadScheduler);
        
        this.PlacePrimaryCallCommand    = ReactiveCommand.CreateFromTask(() => PlaceCallAsync(PrimaryPhoneNumber), observable_validPrimaryPhoneNumber);
        this.PlaceCallWithPhoneCommand  = ReactiveCommand.CreateFromTask<(string number, string phoneId)>(PlaceCallWithPhoneAsync, observable_validPrimaryPhoneNumber);
        
        // Chat and email have no target for a group, so both stay empty commands.
        this.ShowRelatedChatCommand     = CommandUtils.CreateEmptyCommand();
        this.SendEmailCommand           = CommandUtils.CreateEmptyCommand<string>();
        this.GrabCallCommand            = ReactiveCommand.CreateFromTask(GrabCallAsync, observable_validUserToSpeakWith);
        
        this.CommandSetTelephonyDetail  = ReactiveCommand.CreateFromTask<OneHubTelephonyDetail>(GetTelephonyDetailsAsync);
        this.CommandSetRedirects        = ReactiveCommand.CreateFromTask<List<OneHubRedirect>>(GetRedirectsAsync);
        
        // Groups offer only the place-call entry with its number and phone submenu.
        this.ContextMenuEntries = async () =>
        {
            var menuEntries = new List<ContextMenuEntry>();

            menuEntries.Add(new ContextMenuEntry    (LocalizationResource.CommonPlaceCall, ImageManager.GetImageUri("telephone.svg", ImageCategory.Common), PlaceCallWithPhoneCommand, null, await CreatePlaceCallContextMenuEntriesAsync()));

            return menuEntries;
        };

        this.CommandSetTelephonyDetail
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(telephonyDetail => TelephonyDetail = telephonyDetail)
            .DisposeWith(_cleanUp);

        this.CommandSetRedirects
            .WhereNotNull()
            .Select(FilterDisabledRedirects)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(redirections => Redirections = redirections)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// Builds one entry per phone number of this entry, each with one child per own phone, and each
    /// child runs PlaceCallWithPhoneCommand with (number, phone id). Example: two numbers and three
    /// phones give two entries with three children each. Without phones or with an empty number
    /// list the result is empty; a null PhoneNumbers yields null.
    /// </summary>
    internal async Task<IEnumerable<ContextMenuEntry>?> CreatePlaceCallContextMenuEntriesAsync()
    {
        var phones      = await _oneHubMeService.GetPhonesAsync();
        // Read after the await, so the list is the one current when the phones arrive.
        var phoneNumbers = PhoneNumbers;

        // Null PhoneNumbers makes "phoneNumbers?.Count == 0" false, so that case falls through to
        // the null-conditional Select.
        if (phones.Count == 0 || phoneNumbers?.Count == 0)
        {
            return Array.Empty<ContextMenuEntry>();
        }

        return phoneNumbers?.Select(phoneNumber => new ContextMenuEntry(phoneNumber.ResolvedNumber, null, null, null, 
            phones.Select(phone => new ContextMenuEntry(phone.Name.GetFriendlyPhoneId(), null, PlaceCallWithPhoneCommand, (phoneNumber.ResolvedNumber, phone.Id)))));
    }
    
    /// <summary>
    /// One entry per address, with the address as the command argument; null when EmailAddresses is
    /// null, as in the group constructor.
    /// </summary>
    internal IEnumerable<ContextMenuEntry>? CreateSendEmailContextMenuEntries() => EmailAddresses?.Select(emailAddress => new ContextMenuEntry(emailAddress, null, SendEmailCommand, emailAddress));

    /// <summary>
    /// Four outcomes. A user id without a hash yields null. A missing user id yields the generic
    /// avatar. A hash already in the avatar cache yields the cached image. Otherwise the image is
    /// downloaded by user id and stored under the hash.
    /// </summary>
    private async Task<ImageSource?> GetAvatarWithUserIdAsync(string? userId, string? avatarHash)
    {
        if (!string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(avatarHash))
        {
            return null;
        }

        if (string.IsNullOrEmpty(userId))
        {
            return ImageManager.GetAvatarImageSource();
        }

        // The cache is keyed by hash, so an unchanged hash reuses the stored image without a
        // server call.
        if (_avatarService.TryGet(avatarHash, out var avatar))
        {
            return avatar?.Image;
        }

        var avatarData = await _oneHubUserService.GetAvatarAsync(userId);
        // Stored under the hash, so later emissions of the same hash hit the cache above.
        avatar = await _avatarService.AddAsync(avatarHash, avatarData);

        return avatar?.Image;
    }

    /// <summary>
    /// Dials with an empty phone id.
    /// </summary>
    private async Task PlaceCallAsync(string phoneNumber)
    {
        await PlaceCallAsync(phoneNumber, string.Empty);
    }

    private async Task PlaceCallWithPhoneAsync((string number, string phoneId) callInfo)
    {
        await PlaceCallAsync(callInfo.number, callInfo.phoneId);
    }

    /// <summary>
    /// An empty number falls back to PrimaryPhoneNumber; if that is empty too, nothing is dialed or
    /// tracked. The metric is recorded before the call is placed.
    /// </summary>
    private async Task PlaceCallAsync(string phoneNumber, string phoneId)
    {
        phoneNumber = string.IsNullOrEmpty(phoneNumber) ? PrimaryPhoneNumber : phoneNumber;

        if (string.IsNullOrEmpty(phoneNumber))
        {
            return;
        }

        Tracking.TrackMetrics("PlaceCall", Group);
            
        await _phoneService.PlaceCallWithPhoneAsync(phoneNumber, phoneId, PhoneNumberSource.OperatingField, "");
    }

    /// <summary>
    /// Does nothing without a JabberId. Otherwise it creates the conversation and shows it at the
    /// top-left in the callback passed to Await, supplying a localized error text for a session
    /// that cannot open.
    /// </summary>
    private void ShowRelatedChat()
    {
        if (string.IsNullOrEmpty(JabberId))
        {
            return;
        }

        _chatConversationFactory.CreateAsync(JabberId)
            .Await(chatConversationViewModel =>
            {
                _dialogService.Show(chatConversationViewModel, JabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened, null, false, ScreenPosition.TopLeft);
            });
    }
    
    /// <summary>
    /// A null argument falls back to the Email property; subject and body are passed empty.
    /// </summary>
    private void SendEmail(string email)
    {
        email ??= Email;
        ProcessUtils.OpenEmail(email, string.Empty, string.Empty);
    }


    /// <summary>
    /// User entries grab by user id plus primary number; every other group value uses the group-id
    /// call.
    /// </summary>
    private async Task GrabCallAsync()
    {
        switch (Group)
        {
            case EntityStatusGroup.User: await _phoneService.GrabCallByUserAsync(Id, PrimaryPhoneNumber); break;
            default: await _phoneService.GrabCallByGroupAsync(Id); break;
        }
    }

    /// <summary>
    /// Fetches details only while ringing or established. If the service returns none, a
    /// placeholder detail is built whose call state is Dialing for Ringing and Established for
    /// Established. When several are returned, the first one is used.
    /// </summary>
    private async Task<OneHubTelephonyDetail> GetTelephonyDetailsAsync()
    {
        var telephonyState = PresenceStateProxy?.TelephonyState;
        // A null state, as when PresenceStateProxy is null, also fails both tests and returns
        // null.
        if (telephonyState is not OneHubTelephonyState.Established and not OneHubTelephonyState.Ringing)
        {
            return null;
        }

        var presenceTarget = Group == EntityStatusGroup.User
            ? PresenceTarget.User
            : PresenceTarget.Group;
            
        var telephonyDetails = await _oneHubPresenceService.GetTelephonyDetails(Id, presenceTarget);

        return !telephonyDetails.Any()
            ? new OneHubTelephonyDetail(string.Empty, string.Empty, telephonyState == OneHubTelephonyState.Ringing ? OneHubCallState.Dialing : OneHubCallState.Established, TimeSpan.Zero, true)
            : telephonyDetails.First();
    }

    /// <summary>
    /// Returns null once the proxy is gone, for example after Dispose; the subscriber drops that
    /// result.
    /// </summary>
    private async Task<List<OneHubRedirect>?> GetRedirectsAsync()
    {
        if (PresenceStateProxy == null)
        {
            return null;
        }

        var presenceTarget = Group == EntityStatusGroup.User
            ? PresenceTarget.User
            : PresenceTarget.Group;

        return await _oneHubPresenceService.GetAlwaysRedirects(Id, presenceTarget);
    }

    /// <summary>
    /// Keeps only enabled redirects, in their original order.
    /// </summary>
    private List<OneHubRedirect> FilterDisabledRedirects(List<OneHubRedirect> redirects) => redirects.Where(redirect => redirect.Enabled).ToList();
    
    /// <summary>
    /// Takes the first character of each part and uppercases the result. If either part is null or
    /// empty, indexing throws and the catch uses the first non-empty part's first character, or
    /// "NA" when both are empty. Example: "anna" and null give "A".
    /// </summary>
    private string GetNameInitials(string firstName, string lastName)
    {
        string initials;
        try
        {
            initials = $"{firstName[0]}{lastName[0]}";
        }
        catch
        {
            initials = string.IsNullOrEmpty(firstName) ? string.IsNullOrEmpty(lastName) ? "NA" : lastName.Substring(0, 1) : firstName.Substring(0, 1);
        }

        return initials.ToUpper();
    }

    #region Clean Up

    /// <summary>
    /// Unsubscribing comes first because it reads PresenceStateProxy.Id, which is gone once the
    /// proxy is disposed and nulled. Setting the proxy to null makes later UnsubscribePresenceState
    /// and GetRedirectsAsync calls return early. The base Dispose is called every time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                UnsubscribePresenceState();
                
                _cleanUp.Dispose();
                
                PlacePrimaryCallCommand?.Dispose();
                PlaceCallWithPhoneCommand?.Dispose();
                ShowRelatedChatCommand?.Dispose();
                SendEmailCommand?.Dispose();
                GrabCallCommand?.Dispose();
                CommandSetTelephonyDetail?.Dispose();
                CommandSetRedirects?.Dispose();

                PresenceStateProxy?.Dispose();
                PresenceStateProxy = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
    
    /// <summary>
    /// Skips entries without a proxy, such as those from the phone-number constructor. Otherwise it
    /// unsubscribes the proxy id as a group or user presence; the returned tasks are not awaited,
    /// so Dispose continues without waiting for them.
    /// </summary>
    private void UnsubscribePresenceState()
    {
        if (PresenceStateProxy == null)
        {
            return;
        }

        var id = PresenceStateProxy.Id;
        if (PresenceStateProxy.IsGroupPresence)
        {
            _oneHubPresenceService.UnsubscribeGroupPresenceStatesAsync(new[] { id });
        }
        else
        {
            _oneHubPresenceService.UnsubscribeUserPresenceStatesAsync(new[] { id });
        }
    }

    #endregion
}
