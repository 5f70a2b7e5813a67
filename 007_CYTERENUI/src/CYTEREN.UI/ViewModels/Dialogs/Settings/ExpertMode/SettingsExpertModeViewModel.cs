/*
 * Builds the expert-mode settings page. On activation it reflects over the public properties of
 * Models.Settings and drops the names in HiddenProperties. Each remaining property is wrapped in
 * an ExpertModeSettingsProperty that carries its current value, a category, a default, an optional
 * apply callback and a protection flag. The wrappers sit in a DynamicData source list, which is
 * filtered by SearchTerm and bound into the read-only collection the view shows. Saving calls
 * SetValue on each changed, unprotected wrapper, runs its apply callback to push the value into a
 * running service, and then persists the settings. Resetting calls ResetValue on every wrapper and
 * then fires SaveCommand. Entry to the page needs a one-time confirmation, which turns on
 * UseExpertMode.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.BusyLight;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Outlook;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Tapi;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.ExpertMode;

/// <summary>
/// Category page of the settings dialog. It implements IActivatableViewModel so the property list
/// is built inside WhenActivated, not at construction.
/// </summary>
public class SettingsExpertModeViewModel : SettingsCategoryViewModel, IActivatableViewModel
{
    /// <summary>
    /// IsVisibleProperty matches these names exactly and case-sensitively against
    /// PropertyInfo.Name. A property listed here never gets a wrapper, so this page neither shows,
    /// saves nor resets it. Using nameof keeps the entries tied to the real property names when
    /// they are renamed.
    /// </summary>
    private static readonly string[] HiddenProperties =
    [
        nameof(Models.Settings.ReadonlyUseSoftPhone),
        nameof(Models.Settings.Password),
        nameof(Models.Settings.StartAutomatically),
        nameof(Models.Settings.WindowState),
        nameof(Models.Settings.Dpi),
        nameof(Models.Settings.Height),
        nameof(Models.Settings.Width),
        nameof(Models.Settings.Left),
        nameof(Models.Settings.Top),
        nameof(Models.Settings.InternalRingtoneFile),
        nameof(Models.Settings.ExternalRingtoneFile),
        nameof(Models.Settings.UseRinging),
        nameof(Models.Settings.ConfiguredMicrophoneDeviceName),
        nameof(Models.Settings.ConfiguredSpeakerDeviceName),
        nameof(Models.Settings.ConfiguredRingtoneDeviceName),
        nameof(Models.Settings.RingtoneFiles),
        nameof(Models.Settings.Theme),
        nameof(Models.Settings.Culture),
        nameof(Models.Settings.UseHeadsetSdks),
        nameof(Models.Settings.CustomNeonDashboardHost),
        nameof(Models.Settings.CustomNeonJoinMeetingHost),
        nameof(Models.Settings.CustomNeonToken),
        nameof(Models.Settings.ShowInternalNumberOnFavoriteChanged),
        nameof(Models.Settings.AppReleaseChannel),
        nameof(Models.Settings.UpdaterReleaseChannel)
    ];

    /// <summary>
    /// The services are resolved once in the constructor. The dialog service is used by
    /// CanNavigate; the apply lambdas built in CreateSettingsProperty capture this instance and
    /// call the others when a changed value is saved.
    /// </summary>
    private readonly IDialogService _dialogService;
    private readonly IStatusService _statusService;
    private readonly IBusyLightService _busyLightService;
    private readonly ISipService _sipService;
    private readonly ITapiService _tapiService;
    private readonly IUpdateService _updateService;
    private readonly IChatService _chatService;
    private readonly IOutlookService _outlookService;
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    private readonly IPhoneService _phoneService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IOneHubMeService _oneHubMeService;

    /// <summary>
    /// Makes Dispose release the subscription and the reset command only on the first call.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Links ResetSettingsCommand to SaveCommand; Dispose releases it.
    /// </summary>
    private readonly IDisposable? _resetSettingsSaveSubscribe;

    /// <summary>
    /// Stays null until the view is first activated and Bind assigns it through its out parameter.
    /// GetChangedState, SaveAsync and ResetSettings dereference it with !, so they assume the view
    /// has been activated at least once.
    /// </summary>
    private ReadOnlyObservableCollection<ExpertModeSettingsProperty>? _expertModeSettingsProperties;

    /// <summary>
    /// Drives the WhenActivated block in the constructor, which builds and tears down the list on
    /// each activation and deactivation.
    /// </summary>
    public ViewModelActivator Activator { get; } = new();

    public override SettingsCategory Category => SettingsCategory.ExpertMode;

    public override string Title => LocalizationResource.SettingsExpertModeTitle;

    public override string Description => LocalizationResource.SettingsExpertModeDescription;

    /// <summary>
    /// The image is looked up by file name within the Settings image category.
    /// </summary>
    public override Uri? ImageUri => ImageManager.GetImageUri("expert_mode.svg", ImageCategory.Settings);

    /// <summary>
    /// Holds only the wrappers that pass the current search filter. GetChangedState, SaveAsync and
    /// ResetSettings iterate this collection, so they act on the entries visible for the current
    /// SearchTerm.
    /// </summary>
    public ReadOnlyObservableCollection<ExpertModeSettingsProperty>? ExpertModeSettingsProperties =>
        _expertModeSettingsProperties;

    /// <summary>
    /// Fody weaves property-change notification into this property, so WhenValueChanged in the
    /// filter pipeline sees each edit.
    /// </summary>
    [Reactive] public string? SearchTerm { get; set; }
    /// <summary>
    /// Runs ResetSettings synchronously; its Unit result is then piped into SaveCommand by the
    /// subscription made in the constructor.
    /// </summary>
    public ReactiveCommand<Unit, Unit>? ResetSettingsCommand { get; }

    /// <summary>
    /// Every service is optional: an explicit argument takes precedence, otherwise the Splat
    /// registration is used. The optional scheduler only controls where new search predicates are
    /// observed and defaults to RxApp.MainThreadScheduler.
    /// </summary>
    public SettingsExpertModeViewModel(SettingsViewModel settingsViewModel,
        IDialogService? dialogService = null,
        IStatusService? statusService = null,
        IBusyLightService? busyLightService = null,
        ISipService? sipService = null,
        ITapiService? tapiService = null,
        IUpdateService? updateService = null,
        IChatService? chatService = null,
        IOutlookService? outlookService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IAuthenticationService? authenticationService = null,
        IPhoneService? phoneService = null,
        IOneHubMeService? oneHubMeService = null,
        IScheduler? scheduler = null) : base(settingsViewModel)
    {
        // The ! only silences the nullable warning. When neither an argument nor a registration
        // exists, the field stays null.
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _statusService = statusService ?? Locator.Current.GetService<IStatusService>()!;
        _busyLightService = busyLightService ?? Locator.Current.GetService<IBusyLightService>()!;
        _sipService = sipService ?? Locator.Current.GetService<ISipService>()!;
        _tapiService = tapiService ?? Locator.Current.GetService<ITapiService>()!;
        _updateService = updateService ?? Locator.Current.GetService<IUpdateService>()!;
        _chatService = chatService ?? Locator.Current.GetService<IChatService>()!;
        _outlookService = outlookService ?? Locator.Current.GetService<IOutlookService>()!;
        _phoneNumberConverterService =
            phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>()!;
        _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>()!;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>()!;

        // Runs on every activation and builds a fresh list each time, so each wrapper's value
        // reflects SettingsManager.Settings at that moment. Everything added to disposable is
        // released on deactivation.
        this.WhenActivated(disposable =>
        {
            // Owns the wrappers; its Connect stream feeds the filtered, bound view.
            var sourceList = new SourceList<ExpertModeSettingsProperty>();

            // The list is filled once, before Connect, so the first change set already contains
            // every visible property.
            sourceList.AddRange(typeof(Models.Settings).GetProperties()
                .Where(IsVisibleProperty)
                .Select(CreateSettingsProperty));
            
            // The predicate is observable. Each new search term is lowercased once, observed on
            // the scheduler, and turned by FilterFavorites into a new predicate; DynamicData then
            // re-evaluates every wrapper against it. For example, typing "Log" becomes "log" and
            // keeps any wrapper whose lowercased Name or Description contains "log".
            var expertModeSettingsPropertiesChangeSet = sourceList.Connect()
                .Filter(this.WhenValueChanged(x => x.SearchTerm)
                    .Select(searchTerm => searchTerm?.ToLower())
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Select(FilterFavorites));

            // Bind writes the field through its out parameter and keeps the collection in step
            // with the filtered change set. The subscription ends on deactivation.
            expertModeSettingsPropertiesChangeSet.Bind(out _expertModeSettingsProperties)
                .Subscribe()
                .DisposeWith(disposable);

            // The source list is released with the activation, so the next activation starts from
            // a new list.
            sourceList.DisposeWith(disposable);
        });

        // A synchronous command with no can-execute condition, so it is always enabled.
        ResetSettingsCommand = ReactiveCommand.Create(ResetSettings);

        //
        // Subscribe to SaveCommand to reset the ChangedState
        //
        _resetSettingsSaveSubscribe = ResetSettingsCommand.InvokeCommand(SaveCommand);
    }

    /// <summary>
    /// The page counts as Changed as soon as any visible wrapper's Value differs from its
    /// OriginValue by the != operator. Otherwise the base class decides, which lets the base report
    /// changes of its own.
    /// </summary>
    public override SettingsChangedState GetChangedState()
    {
        if (_expertModeSettingsProperties!.Any(settingsProperty =>
                settingsProperty.Value != settingsProperty.OriginValue))
            return SettingsChangedState.Changed;

        return base.GetChangedState();
    }

    /// <summary>
    /// Where is lazy, so the comparison runs for each wrapper while the loop walks the collection.
    /// A protected wrapper is skipped completely: it is neither written nor applied.
    /// </summary>
    public override Task SaveAsync()
    {
        var changedSettingsProperties = _expertModeSettingsProperties!
            .Where(settingsProperty => settingsProperty.Value != settingsProperty.OriginValue);

        // For example, UseSoftPhone is protected when ReadonlyUseSoftPhone was true at the time
        // its wrapper was built.
        foreach (var expertModeSettingsProperty in changedSettingsProperties)
            if (!expertModeSettingsProperty.IsProtectedValue)
            {
                // SetValue runs before Apply, and the order matters. The UseSoftPhone callback may
                // write false into SettingsManager.Settings, and because it runs second that
                // override wins over the edited value.
                expertModeSettingsProperty.SetValue();

                try
                {
                    // Apply is null for wrappers without a callback. Their new value only takes
                    // effect through the settings object.
                    expertModeSettingsProperty.Apply?.Invoke(expertModeSettingsProperty.Value);
                }
                catch (Exception e)
                {
                    // A throwing callback is only logged, so the remaining changed wrappers are
                    // still written and applied.
                    Logger.Error(e);
                }
            }

        // A single save after the loop persists every written value together with any override a
        // callback made.
        SettingsManager.Save();
        return base.SaveAsync();
    }

    /// <summary>
    /// Once UseExpertMode is true, navigation is allowed without asking again.
    /// </summary>
    public override bool CanNavigate()
    {
        if (SettingsManager.Settings.UseExpertMode) return true;

        // The dialog result is a nullable bool. A null result, for example when the dialog is
        // closed without a choice, counts the same as false.
        var diaResult = _dialogService.ShowMessage(LocalizationResource.CommonNotice,
            LocalizationResource.SettingsExpertModeWarningText, null,
            LocalizationResource.SettingsExpertModeWarningConfirm, null,
            true);
        // Only an explicit true confirms entry to the page.
        if (diaResult.HasValue && diaResult.Value)
        {
            // Sets the flag on the live settings object without saving it here; it is written to
            // storage by a later SettingsManager.Save, such as the one in SaveAsync.
            SettingsManager.Settings.UseExpertMode = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calls ResetValue on every wrapper in the bound, filtered collection. The command's
    /// subscription then sends its result to SaveCommand, so the reset values go through the normal
    /// save path.
    /// </summary>
    private void ResetSettings()
    {
        foreach (var settingsProperty in _expertModeSettingsProperties!) settingsProperty.ResetValue();
    }

    /// <summary>
    /// Called once per property by the LINQ Where in the activation block; a property is visible
    /// unless its exact name is in HiddenProperties.
    /// </summary>
    private bool IsVisibleProperty(PropertyInfo propertyInfo)
    {
        return !HiddenProperties.Contains(propertyInfo.Name);
    }

    /// <summary>
    /// Returns a closure over the already lowercased term, and DynamicData calls it once for each
    /// wrapper.
    /// </summary>
    private Func<ExpertModeSettingsProperty, bool> FilterFavorites(string? searchTerm)
    {
        return expertModeSettingsProperty =>
        {
            // A null or empty term keeps everything, so clearing the search box shows the full
            // list again.
            if (string.IsNullOrEmpty(searchTerm))
                return true;

            // Only the wrapper's text is lowercased here; the term arrives lowercased, so matching
            // ignores case. For example, the term "idle" matches a name containing "Idle".
            if (expertModeSettingsProperty.Name.ToLower().Contains(searchTerm))
                return true;

            if (expertModeSettingsProperty.Description.ToLower().Contains(searchTerm))
                return true;

            return false;
        };
    }

    /// <summary>
    /// Reads the property's current value by reflection from the live SettingsManager.Settings. The
    /// switch then picks the metadata for known names. A name with no case keeps category Unknown,
    /// no apply callback, no protection, and a default taken from its type.
    /// </summary>
    private ExpertModeSettingsProperty CreateSettingsProperty(PropertyInfo propertyInfo)
    {
        var value = propertyInfo.GetValue(SettingsManager.Settings);
        var category = ExpertModeCategory.Unknown;
        var isProtectedValue = false;
        object? defaultValue = null;
        Action<object?>? apply = null;

        // Cases that only set a category still rely on GetDefaultValue for their default.
        switch (propertyInfo.Name)
        {
            case nameof(Models.Settings.NetworkHost):
                category = ExpertModeCategory.Connection;
                break;
            case nameof(Models.Settings.LoginId):
                category = ExpertModeCategory.Connection;
                break;
            case nameof(Models.Settings.Password):
                category = ExpertModeCategory.Connection;
                break;
            case nameof(Models.Settings.SavePassword):
                category = ExpertModeCategory.Connection;
                break;
            case nameof(Models.Settings.ManualWebPortOverride):
                category = ExpertModeCategory.Connection;
                break;
            case nameof(Models.Settings.UseSoftPhone):
                // Checks the "uci_autoprovisioning" permission before touching the phone service.
                // Without that permission the callback forces UseSoftPhone back to false on the
                // settings object and returns; SaveAsync then persists that override.
                apply = obj =>
                {
                    // Throughout these callbacks, a type pattern that does not match makes the
                    // callback return silently. This covers both a null value and a value of an
                    // unexpected type.
                    if (obj is not bool value)
                        return;

                    if (!_oneHubMeService.IsPermissionGranted("uci_autoprovisioning"))
                    {
                        SettingsManager.Settings.UseSoftPhone = false;
                        return;
                    }

                    try
                    {
                        // The returned task is not awaited, so the catch only sees exceptions
                        // thrown synchronously by the call.
                        _phoneService.SetUseSoftPhoneAsync(value);
                    }
                    catch (Exception e)
                    {
                        Logger.Info(e.Message);
                    }
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultUseSoftPhone;
                // The flag is read once, when the wrapper is built; a later change to
                // ReadonlyUseSoftPhone takes effect only on the next activation.
                isProtectedValue = SettingsManager.Settings.ReadonlyUseSoftPhone;
                break;
            case nameof(Models.Settings.SelectSoftPhoneOnLogin):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    // Pushes the new value into the phone service, so it takes effect without a
                    // restart.
                    _phoneService.SelectSoftPhoneOnLogin = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultSelectSoftPhoneOnLogin;
                break;
            case nameof(Models.Settings.SelectSoftPhoneOnAcceptingCall):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    _phoneService.SelectSoftPhoneOnAcceptingCall = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultSelectSoftPhoneOnAcceptingCall;
                break;
            case nameof(Models.Settings.UseKiNoiseFiltering):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    // Forwards the flag to the SIP service, which is the only component told about
                    // it here.
                    _sipService.UseKiNoiseFiltering = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultUseKiNoiseFiltering;
                break;
            case nameof(Models.Settings.KiNoiseFilteringModel):
                apply = obj =>
                {
                    if (obj is not string value)
                        return;

                    _sipService.KiNoiseFilteringModel = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultKiNoiseFilteringModel;
                break;
            case nameof(Models.Settings.SuppressCloseMessage):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.SuppressLogoutMessage):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.StartAutomatically):
                category = ExpertModeCategory.Unknown;
                break;
            case nameof(Models.Settings.WindowState):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultWindowState;
                break;
            case nameof(Models.Settings.Dpi):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultDpi;
                break;
            case nameof(Models.Settings.Height):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultHeight;
                break;
            case nameof(Models.Settings.Width):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultWidth;
                break;
            case nameof(Models.Settings.Left):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.Top):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.StartMinimized):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.MinimizeToTrayIcon):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.Topmost):
                category = ExpertModeCategory.View;
                break;
            case nameof(Models.Settings.ShowCallListStatus):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultShowCallListStatus;
                break;
            case nameof(Models.Settings.PinCompactView):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultPinCompactView;
                break;
            case nameof(Models.Settings.RingtoneFiles):
                category = ExpertModeCategory.Ringing;
                break;
            case nameof(Models.Settings.InternalRingtoneFile):
                category = ExpertModeCategory.Ringing;
                defaultValue = Models.Settings.DefaultInternalRingtoneFile;
                break;
            case nameof(Models.Settings.ExternalRingtoneFile):
                category = ExpertModeCategory.Ringing;
                defaultValue = Models.Settings.DefaultExternalRingtoneFile;
                break;
            case nameof(Models.Settings.ConfiguredMicrophoneDeviceName):
                category = ExpertModeCategory.Voice;
                defaultValue = Models.Settings.DefaultMicrophoneDeviceName;
                break;
            case nameof(Models.Settings.ShowMissedCallNotification):
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultShowMissedCallNotification;
                break;
            case nameof(Models.Settings.ShowMissedGroupCallNotification):
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultShowMissedGroupCallNotification;
                break;
            case nameof(Models.Settings.ConfiguredSpeakerDeviceName):
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultSpeakerDeviceName;
                break;
            case nameof(Models.Settings.ConfiguredRingtoneDeviceName):
                category = ExpertModeCategory.Ringing;
                defaultValue = Models.Settings.DefaultRingtoneDeviceName;
                break;
            case nameof(Models.Settings.UseRinging):
                category = ExpertModeCategory.Ringing;
                defaultValue = Models.Settings.DefaultUseRinging;
                break;
            case nameof(Models.Settings.UseKuandoBusyLight):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    // Changes to the busy-light settings go straight to the busy-light service.
                    _busyLightService.UseKuandoBusyLight = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultUseKuandoBusyLight;
                break;
            case nameof(Models.Settings.KuandoBusyLightRingingSound):
                apply = obj =>
                {
                    if (obj is not string value)
                        return;

                    _busyLightService.BusyLightRingingSound = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultKuandoBusyLightRingingSound;
                break;
            case nameof(Models.Settings.KuandoBusyLightRingingVolume):
                apply = obj =>
                {
                    // The volume is accepted only as a boxed int; any other numeric type is
                    // ignored.
                    if (obj is not int value)
                        return;

                    _busyLightService.BusyLightRingingVolume = value;
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultKuandoBusyLightRingingVolume;
                break;
            // No explicit default is set here, so the default comes from GetDefaultValue; for a
            // bool property that is false.
            case nameof(Models.Settings.HideOwnCountryCode):
                category = ExpertModeCategory.Telephony;
                apply = obj =>
                {
                    if (obj is not bool value) return;
                    _phoneNumberConverterService.HideOwnCountryCode = value;
                };
                break;
            case nameof(Models.Settings.ShowFloatingCallManagerOnCall):
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultShowFloatingCallManagerOnCall;
                break;
            case nameof(Models.Settings.SetWindowToForegroundOnCall):
                category = ExpertModeCategory.Telephony;
                break;
            case nameof(Models.Settings.MaxCountArchiveFiles):
                category = ExpertModeCategory.Logging;
                defaultValue = Models.Settings.DefaultMaxCountArchiveFiles;
                break;
            case nameof(Models.Settings.LogLevel):
                // One log level is sent to three places: the NLog configuration, the SIP service
                // and the TAPI service. The TAPI call returns a task that is not awaited here.
                apply = obj =>
                {
                    if (obj is not int value) return;
                    NLogConfigurator.SetLogLevel(value);
                    _sipService?.SetLogLevel(value);
                    _tapiService?.SetLogLevelAsync(value);
                };
                category = ExpertModeCategory.Logging;
                defaultValue = Models.Settings.DefaultLogLevel;
                break;
            case nameof(Models.Settings.TraceLocalAudio):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    _sipService?.SetRecordLocalAudio(value);
                };
                category = ExpertModeCategory.Logging;
                defaultValue = Models.Settings.DefaultTraceLocalAudio;
                break;
            case nameof(Models.Settings.WriteFullDump):
                category = ExpertModeCategory.Logging;
                defaultValue = Models.Settings.DefaultWriteFullDump;
                break;
            case nameof(Models.Settings.WriteReportOnCrash):
                category = ExpertModeCategory.Logging;
                defaultValue = Models.Settings.DefaultWriteReportOnCrash;
                break;
            case nameof(Models.Settings.AutoAwayMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayIdleMessage;
                break;
            case nameof(Models.Settings.AutoPresenceOutlookMeetingMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoPresenceOutlookMeetingMessage;
                break;
            case nameof(Models.Settings.AutoPresenceOfflineMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoPresenceOfflineMessage;
                break;
            case nameof(Models.Settings.AutoAwayIdle):
                // Ignores the passed value and only asks the status service to update the idle
                // time. Because SaveAsync calls SetValue first, the new setting is already on the
                // settings object when this runs.
                apply = _ => _statusService.UpdateIdleTime();
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayIdle;
                break;
            case nameof(Models.Settings.AutoAwayIdleSeconds):
                // Shares the same callback as AutoAwayIdle, so changing either the flag or the
                // seconds triggers the same update.
                apply = _ => _statusService.UpdateIdleTime();
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayIdleSeconds;
                break;
            case nameof(Models.Settings.AutoAwayScreenSaver):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayScreenSaver;
                break;
            case nameof(Models.Settings.AutoAwayComputerLocked):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayComputerLocked;
                break;
            case nameof(Models.Settings.AutoAwayOutlookMeeting):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAutoAwayOutlookMeeting;
                break;
            case nameof(Models.Settings.IsImProviderActivated):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultIsImProviderActivated;
                break;
            case nameof(Models.Settings.CheckRegisteredImProvider):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultCheckRegisteredImProvider;
                break;
            case nameof(Models.Settings.CustomNeonDashboardHost):
                category = ExpertModeCategory.Unknown;
                break;
            case nameof(Models.Settings.CustomNeonJoinMeetingHost):
                category = ExpertModeCategory.Unknown;
                break;
            case nameof(Models.Settings.CustomNeonToken):
                category = ExpertModeCategory.Unknown;
                break;
            case nameof(Models.Settings.Language):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultLanguage;
                break;
            case nameof(Models.Settings.Theme):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultTheme;
                break;
            case nameof(Models.Settings.ConfigureFaxPrinterOnStart):
                category = ExpertModeCategory.Fax;
                defaultValue = Models.Settings.DefaultConfigureFaxPrinterOnStart;
                break;

            case nameof(Models.Settings.ShowInternalNumberOnFavorite):
                category = ExpertModeCategory.View;
                defaultValue = Models.Settings.DefaultShowInternalNumberOnFavorite;
                break;

            case nameof(Models.Settings.TapiCallerIdFormat):
                apply = obj =>
                {
                    // The enum is matched by its exact type, PhoneNumberFormat; any other type
                    // leaves the TAPI format unchanged.
                    if (obj is not PhoneNumberFormat value) return;
                    _tapiService?.SetTapiCallerIdFormat(value);
                };
                category = ExpertModeCategory.Telephony;
                defaultValue = Models.Settings.DefaultTapiCallerIdFormat;
                break;
            case nameof(Models.Settings.SoundFileOnNewChatMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultSoundFileOnNewChatMessage;
                break;
            case nameof(Models.Settings.SentFilesFolder):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultSentFilesFolder;
                break;
            case nameof(Models.Settings.ReceivedFilesFolder):
                // Only the received-files folder is pushed to the chat service; the sent-files
                // folder above has no callback.
                apply = obj =>
                {
                    if (obj is not string value) return;
                    _chatService.SetReceivedFilesFolder(value);
                };
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultReceivedFilesFolder;
                break;
            case nameof(Models.Settings.PlaySoundOnNewChatMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultPlaySoundOnNewChatMessage;
                break;
            case nameof(Models.Settings.ShowNotificationOnNewChatMessage):
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultShowNotificationOnNewChatMessage;
                break;
            case nameof(Models.Settings.AcceptIncomingImagesAutomatically):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    _chatService.SetAutoAcceptImageFiles(value);
                };
                category = ExpertModeCategory.Chat;
                defaultValue = Models.Settings.DefaultAcceptIncomingImagesAutomatically;
                break;
            case nameof(Models.Settings.IsAutoUpdateCheckEnabled):
                apply = obj =>
                {
                    if (obj is not bool value)
                        return;

                    // Switching the flag turns the update service's automatic check on or off
                    // immediately.
                    _updateService.ToggleAutoUpdateCheck(value);
                };
                category = ExpertModeCategory.AutoUpdate;
                defaultValue = Models.Settings.DefaultIsUpdateCheckEnabled;
                break;
            case nameof(Models.Settings.AutoUpdateCheckSkipVersion):
                apply = obj =>
                {
                    if (obj is not string value)
                        return;

                    // The version string to skip goes straight to the update service.
                    _updateService.SkipAutoUpdateCheckVersion(value);
                };
                category = ExpertModeCategory.AutoUpdate;
                defaultValue = Models.Settings.DefaultAutoUpdateCheckSkipVersion;
                break;
            case nameof(Models.Settings.UseExpertMode):
                category = ExpertModeCategory.Settings;
                // The default is the literal false rather than a constant from the settings model.
                defaultValue = false;
                break;
            case nameof(Models.Settings.SuppressTranscriptionStartedMessage):
                category = ExpertModeCategory.CallManager;
                defaultValue = Models.Settings.DefaultSuppressTranscriptionStartedMessage;
                break;
        }

        // A case's default wins; otherwise, or when that default is null, the type default
        // applies. For example, a bool with no case default gets false, an int gets 0, and a
        // string gets null.
        return new ExpertModeSettingsProperty(propertyInfo, value)
        {
            Apply = apply,
            Category = category,
            DefaultValue = defaultValue ?? GetDefaultValue(propertyInfo.PropertyType),
            IsProtectedValue = isProtectedValue
        };
    }

    /// <summary>
    /// Reference types get null. A value type gets the instance built by its parameterless
    /// constructor, which is the zero value for numbers and enums; for Nullable&lt;T&gt;,
    /// CreateInstance returns null.
    /// </summary>
    private object? GetDefaultValue(Type type)
    {
        if (!type.IsValueType) return null;

        return System.Activator.CreateInstance(type);
    }

    /// <summary>
    /// Managed resources are released only when disposing is true and only on the first call, while
    /// the base Dispose runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The link to SaveCommand is ended before the command itself is disposed.
                _resetSettingsSaveSubscribe?.Dispose();
                ResetSettingsCommand?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
