/*
 * View model for one entry in a list of people and numbers, built from user details, group
 * details, a bare name and number, or a resolved contact. Every protected constructor first chains
 * into the private one, which sets the UI flag defaults, binds the internal-number setting and
 * creates commands that mostly forward to the inner EntityStatusViewModel. The typed constructor
 * then builds that inner view model and copies name, numbers and addresses from the source. All
 * but the contact constructor also keep AdditionalInfo in step through GetAdditionalInfo, and
 * Dispose tears down subscriptions, commands and the inner view model together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Controls;

public class EntityStatusFieldViewModel : DisposableReactiveObject
{
    private protected readonly IPhoneService PhoneService;

    bool _disposed;

    private readonly CompositeDisposable _cleanUp = new();

    [Reactive]
    public EntityStatusViewModel? EntityStatusViewModel { get; private set; }

    private EntityStatusFieldViewModel(
        IPhoneService? phoneService = null,
        IScheduler?    scheduler    = null
    )
    {
        // Falls back to the Splat locator when no service is passed; the null-forgiving operator
        // assumes an IPhoneService is registered there.
        this.PhoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;

        // Default menu is empty; subclasses swap in their own builder through the protected
        // setter, and it is only invoked when the menu is opened.
        ContextMenuEntries = () => Task.FromResult(new List<ContextMenuEntry>());

        // With single-click off by default, CommandClick does nothing unless a subclass turns
        // IsSingleClickExecuteActive on.
        IsSingleClickExecuteActive = false;
        IsDoubleClickExecuteActive = true;
        TransparentBackgroundRequired = false;
        HoverButtonsVisible = true;
        HidePlaceCallHoverButton = false;
        HideShowRelatedChatHoverButton = false;
        HideForwardHoverButton = true;
        IsExtraMenuRequired = true;

        // The chained constructors pass only the phone service, so this observation uses the task
        // pool scheduler unless the private constructor is called with one.
        SettingsManager.Settings.ShowInternalNumberOnFavoriteChanged
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .ToPropertyEx(this, x => x.ShowInternalNumberOnFavorite)
            .DisposeWith(this._cleanUp);

        this.ForwardCallCommand = ReactiveCommand.CreateFromTask(this.ForwardCallAsync);
        this.CommandClick = ReactiveCommand.CreateFromTask<MouseButtonEventArgs>(this.HandleClickAsync);
        this.CommandSingleClick = ReactiveCommand.CreateFromTask(this.HandleSingleClickAsync);
        // The number is sent with an empty second element; once EntityStatusViewModel is null, as
        // after Dispose, the command just emits one Unit.
        this.PlaceCallCommand = ReactiveCommand.CreateFromObservable<string, Unit>(phoneNumber =>
            this.EntityStatusViewModel?.PlaceCallWithPhoneCommand.Execute((phoneNumber, string.Empty)) ?? Observable.Return(Unit.Default));
        this.ShowRelatedChatCommand = ReactiveCommand.CreateFromObservable(() =>
            this.EntityStatusViewModel?.ShowRelatedChatCommand.Execute() ?? Observable.Return(Unit.Default));
        // The delegate, not a built list, is handed over, so entries are gathered fresh each time
        // the menu opens.
        this.CommandOpenContextMenu = ReactiveCommand.CreateFromTask<object?>(x =>
            ContextMenuHelper.ShowContextMenuAsync(x, this.ContextMenuEntries));
    }

    protected EntityStatusFieldViewModel(
        UserDetails userDetails,
        IPhoneService? phoneService = null,
        IScheduler?    scheduler    = null
    ) : this(phoneService)
    {
        // Benutze die übergebenen Details
        var entityStatusViewModel = new EntityStatusViewModel(userDetails);
        this.Group = entityStatusViewModel.Group;
        this.Name = userDetails.Name;
        // PhoneNumbers keeps all numbers, fax included; FaxNumbers is only the subset with IsFax
        // set.
        this.FaxNumbers =
            userDetails.PhoneNumbers.Where(phoneNumber => phoneNumber.IsFax)
                .ToList();
        this.PhoneNumbers = userDetails.PhoneNumbers;
        this.EmailAddresses = userDetails.EmailAddresses;
        // Must be assigned before the subscription below, because WhenAnyValue emits its current
        // values at once and GetAdditionalInfo reads PrimaryPhoneNumber from this instance.
        this.EntityStatusViewModel = entityStatusViewModel; // get used by the helper methods below

        // The method args must be in a specific order
        this.WhenAnyValue(
                x => x.EntityStatusViewModel.PresenceStateProxy.ChatStateMessage,
                x => x.ShowInternalNumberOnFavorite,
                (phoneStatusText, showInternalNumberOnFavorite) => (phoneStatusText, showInternalNumberOnFavorite))
            .Select(this.GetAdditionalInfo)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(
                additionalInfo => { this.AdditionalInfo = additionalInfo; })
            .DisposeWith(this._cleanUp);
    }
    
    protected EntityStatusFieldViewModel(
        GroupDetails   groupDetails,
        IPhoneService? phoneService = null,
        IScheduler?    scheduler    = null
    ) : this(phoneService)
    {
        // Benutze die übergebenen Details
        var entityStatusViewModel = new EntityStatusViewModel(groupDetails);
        this.Group = entityStatusViewModel.Group;
        // Unlike the user constructor, EmailAddresses is not assigned here, so it stays null for
        // groups.
        this.Name = groupDetails.Group.Name;
        this.FaxNumbers =
            groupDetails.Group.PhoneNumbers.Where(phoneNumber => phoneNumber.IsFax)
                .ToList();
        this.PhoneNumbers = groupDetails.Group.PhoneNumbers;
        // Groups have no chat state, so the status text is always empty and AdditionalInfo is
        // either the primary number or an empty string.
        this.EntityStatusViewModel = entityStatusViewModel; // get used by the helper methods below

        // The method args must be in a specific order
        this.WhenAnyValue(
                x => x.ShowInternalNumberOnFavorite)
            .Select(showInternalNumberOnFavorite =>
                this.GetAdditionalInfo((string.Empty, showInternalNumberOnFavorite)))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(
                additionalInfo => { this.AdditionalInfo = additionalInfo; })
            .DisposeWith(this._cleanUp);
    }
    
    protected EntityStatusFieldViewModel(
        string         name,
        string         phoneNumber,
        IPhoneService? phoneService = null,
        IScheduler?    scheduler    = null
    ) : this(phoneService)
    {
        // Benutze die übergebenen Details
        var entityStatusViewModel = new EntityStatusViewModel(EntityStatusGroup.Other, phoneNumber, name);
        // A bare name and number always lands in the Other group.
        this.Group = entityStatusViewModel.Group;
        this.Name = name;
        // The single number entry carries empty strings for its other text fields and false for
        // both flags; FaxNumbers and EmailAddresses are left null.
        this.PhoneNumbers = [
            new OneHubPhoneNumber(
                string.Empty,
                string.Empty,
                string.Empty,
                phoneNumber,
                false,
                false)
        ];
        this.EntityStatusViewModel = entityStatusViewModel; // get used by the helper methods below

        // The method args must be in a specific order
        this.WhenAnyValue(
                x => x.ShowInternalNumberOnFavorite)
            .Select(showInternalNumberOnFavorite =>
                this.GetAdditionalInfo((string.Empty, showInternalNumberOnFavorite)))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(
                additionalInfo => { this.AdditionalInfo = additionalInfo; })
            .DisposeWith(this._cleanUp);
    }

    /// <summary>
    /// No AdditionalInfo subscription is set up here, so AdditionalInfo stays null for contacts,
    /// and no scheduler is taken.
    /// </summary>
    protected EntityStatusFieldViewModel(
        ResolvedContact resolvedContact,
        IPhoneService?  phoneService = null
    ) : this(phoneService)
    {
        var phoneNumbers = resolvedContact.PhoneNumbers;
        var emailAddresses = resolvedContact.EmailAddresses;
        // Null when the contact has no phone numbers; otherwise the first entry's resolved number
        // becomes the primary one.
        var primaryPhoneNumber = phoneNumbers.FirstOrDefault()?.ResolvedNumber;
        // Outlook contacts go to PinnedContact, all others to Contact.
        this.EntityStatusViewModel =
            new EntityStatusViewModel(
                resolvedContact.IsOutlookContact ? EntityStatusGroup.PinnedContact : EntityStatusGroup.Contact,
                primaryPhoneNumber)
            {
                PhoneNumbers = phoneNumbers,
                EmailAddresses = emailAddresses,
                PrimaryPhoneNumber = primaryPhoneNumber,
                Email = emailAddresses?.FirstOrDefault()
            };
        this.Group = this.EntityStatusViewModel.Group;
        this.Name = resolvedContact.Name;
        this.FaxNumbers = resolvedContact.FaxNumbers;
        this.PhoneNumbers = resolvedContact.PhoneNumbers;
        this.EmailAddresses = resolvedContact.EmailAddresses;
    }
    
    /// <summary>
    /// List of numbers to call.
    /// Will be empty for most forwarding actions.
    /// </summary>
    public List<OneHubPhoneNumber> FaxNumbers { get; }

    /// <summary>
    /// List of numbers to call
    /// Will be empty for most forwarding actions.
    /// </summary>
    public List<OneHubPhoneNumber> PhoneNumbers { get; }

    /// <summary>
    /// List of email address to call.
    /// Will be empty for most forwarding actions.
    /// </summary>
    public HashSet<string> EmailAddresses { get; }

    public string Name { get; set; }

    /// <summary>
    /// If any opaque background is required for this item ui element this prop changes to true.
    /// </summary>
    public bool TransparentBackgroundRequired { get; protected set; }

    /// <summary>
    /// Filled by ToPropertyEx in the private constructor; false until the setting first emits.
    /// </summary>
    [ObservableAsProperty]
    protected bool ShowInternalNumberOnFavorite { get; }

    public bool IsSingleClickExecuteActive { get; protected set; }

    public bool IsDoubleClickExecuteActive { get; protected set; }

    public bool HoverButtonsVisible { get; protected set; }

    public bool HidePlaceCallHoverButton { get; protected set; }

    public bool HideShowRelatedChatHoverButton { get; protected set; }

    public bool HideForwardHoverButton { get; protected set; }

    public Func<Task<List<ContextMenuEntry>>> ContextMenuEntries { get; protected set; }

    [Reactive]
    public bool IsExtraMenuRequired { get; protected set; }

    [Reactive]
    public string? AdditionalInfo { get; private set; }

    public EntityStatusGroup Group { get; private set; }

    public ReactiveCommand<Unit, Unit> ForwardCallCommand { get; }

    /// <summary>
    /// Does nothing by default, matching HideForwardHoverButton being true; subclasses that show
    /// the button override this.
    /// </summary>
    protected virtual async Task ForwardCallAsync()
    {
    }

    public ReactiveCommand<MouseButtonEventArgs, Unit> CommandClick { get; }

    public ReactiveCommand<Unit, Unit> CommandSingleClick { get; }

    /// <summary>Calls the given number of the entity, its primary number where none is given.</summary>
    public ReactiveCommand<string, Unit> PlaceCallCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowRelatedChatCommand { get; }

    /// <summary>
    /// No-op hook reached only through HandleClickAsync when single-click execution is active.
    /// </summary>
    protected virtual Task HandleSingleClickAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The mouse event args are not inspected; only the inner view model and the single-click flag
    /// gate the call.
    /// </summary>
    private async Task HandleClickAsync(MouseButtonEventArgs e)
    {
        if (this.EntityStatusViewModel == null || !this.IsSingleClickExecuteActive)
        {
            return;
        }

        await this.HandleSingleClickAsync();
    }

    public ReactiveCommand<object?, Unit> CommandOpenContextMenu { get; }

    /// <summary>
    /// With the setting off the status text is returned as is; on, e.g. number "200" and text
    /// "Busy" give "200 - Busy", and empty text gives just "200".
    /// </summary>
    private string GetAdditionalInfo((string PhoneStatusText, bool ShowInternalNumberOnFavorite) args)
    {
        var (phoneStatusText, showInternalNumberOnFavorite) = args;
        // The null-forgiving operator hides a null primary number; then the result is null for
        // empty text, or " - Busy" for text "Busy".
        var primaryPhoneNumber = this.EntityStatusViewModel.PrimaryPhoneNumber!;
        var additionalInfo = phoneStatusText;
        if (showInternalNumberOnFavorite)
        {
            if (string.IsNullOrEmpty(phoneStatusText))
            {
                additionalInfo = primaryPhoneNumber;
            }
            else
            {
                additionalInfo = primaryPhoneNumber + " - " + phoneStatusText;
            }
        }

        return additionalInfo;
    }
    
    protected override void Dispose(bool disposing)
    {
        // Repeated calls return here, so subscriptions and commands are only disposed once.
        if (this._disposed)
        {
            return;
        }

        if (disposing)
        {
            // Release the composite disposable for private and protected subscribers
            this._cleanUp.Dispose();

            this.ForwardCallCommand?.Dispose();
            this.CommandClick?.Dispose();
            this.CommandSingleClick?.Dispose();
            this.PlaceCallCommand?.Dispose();
            this.ShowRelatedChatCommand?.Dispose();
            this.CommandOpenContextMenu?.Dispose();

            this.EntityStatusViewModel?.Dispose();
            // Cleared so PlaceCallCommand and ShowRelatedChatCommand take their fallback path
            // instead of using a disposed view model.
            this.EntityStatusViewModel = null;
        }

        this._disposed = true;

        // The base is called on both the disposing and finalizer paths.
        base.Dispose(disposing);
    }
}
