using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using SolvaRia.DoorCam;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.CallbackOnBusy;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Extras;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Inquiry;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Redirect;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Transcription;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Voicemail;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;

/// <summary>
///     Represents a view model for managing a group of calls.
/// </summary>
public class CallGroupViewModel : DisposableReactiveObject
{
    /// <summary>
    ///     Gets the service responsible for resolving contact information.
    /// </summary>
    private readonly IContactResolverService _contactResolverService;

    /// <summary>
    ///     Gets the service responsible for converting phone numbers.
    /// </summary>
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;

    /// <summary>
    ///     Logger instance for capturing and recording log messages for this class.
    /// </summary>
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    ///     Disposable container for managing the lifetime of subscriptions and other disposable resources.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = [];

    /// <summary>
    ///     A list that holds all the available call action view models.
    /// </summary>
    private readonly List<CallActionViewModel> _callActionViewModels;

    /// <summary>
    ///     Represents a read-only observable collection of call participants' view models.
    /// </summary>
    private readonly ReadOnlyObservableCollection<CallParticipantViewModel> _callParticipantViewModels;

    /// <summary>
    ///     Represents a read-only observable collection of call conference participants' view models.
    /// </summary>
    private readonly ReadOnlyObservableCollection<CallParticipantViewModel> _callConferenceParticipantViewModels;

    /// <summary>
    ///     Read-only collection of visible call action view models (Oberservable).
    /// </summary>
    private readonly ReadOnlyObservableCollection<CallActionViewModel> _visibleCallActionViewModels;

    /// <summary>
    ///     Represents the currently selected call action view model.
    /// </summary>
    private ICallActionViewModel? _selectedCallActionViewModel;

    /// <summary>
    ///     Disposable state field.
    /// </summary>
    private bool _disposed;

    /// <summary>
    ///     Initializes a new instance of the <see cref="CallGroupViewModel"/> class.
    /// </summary>
    /// <param name="callGroup">The call group.</param>
    /// <param name="oneHubTranscriptionSessionService">The one hub transcription session service.</param>
    /// <param name="contactResolverService">The contact resolver service.</param>
    /// <param name="phoneNumberConverterService">The phone number converter service.</param>
    /// <param name="scheduler">The scheduler.</param>
    public CallGroupViewModel // NOSONAR
    (
        CallGroup callGroup,
        IOneHubTranscriptionSessionService? oneHubTranscriptionSessionService = null,
        IContactResolverService? contactResolverService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IScheduler? scheduler = null
    )
    {
        // The transcription service is not kept in a field; only the session subscription built
        // below uses it.
        _contactResolverService = contactResolverService.EnsureService();
        _phoneNumberConverterService = phoneNumberConverterService.EnsureService();
        oneHubTranscriptionSessionService = oneHubTranscriptionSessionService.EnsureService();

        // The proxy must exist before CreateCallActions, which hands it to every action. Shown
        // actions are filtered on IsVisible, and AutoRefresh re-applies the filter whenever an
        // action's visibility flips. They are then sorted by Index. Redirect and RedirectConsult
        // both use 1, and QueueQuery and Transcription both use 3, so each pair relies on their
        // visibility conditions rarely overlapping. List order never decides display order.
        CallGroupProxy = new CallGroupProxy(callGroup);

        // Create call actions
        _callActionViewModels = CreateCallActions();

        // Create observables for (filtered and sorted) call action view model collection
        _callActionViewModels
            .AsObservableChangeSet()
            .AutoRefresh(vm => vm.IsVisible)
            .Filter(vm => vm.IsVisible)
            .Sort(SortExpressionComparer<CallActionViewModel>.Ascending(vm => vm.Index))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _visibleCallActionViewModels)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Create observables for (filtered and transformed) call participant collection
        CallGroupProxy
            .CallParticipants
            .ToObservableChangeSet()
            .Filter
            (
                this.WhenValueChanged(x => x.CallGroupProxy.CallState)
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .Select(FilterParticipants),
                ListFilterPolicy.ClearAndReplace
            )
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(callParticipant => new CallParticipantViewModel(CallGroupProxy, callParticipant))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _callParticipantViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging
            (
                _logger,
                "Error in call participants observable pipeline"
            )
            .DisposeWith(_cleanUp);

        // Create observables for (filtered and transformed) call conference participant collection
        CallGroupProxy
            .ConnectConferenceParticipants()
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(callParticipant => new CallParticipantViewModel(CallGroupProxy, callParticipant))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _callConferenceParticipantViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging
            (
                _logger,
                "Error in conference participants observable pipeline"
            )
            .DisposeWith(_cleanUp);

        // Observable of the current transcription session proxy
        oneHubTranscriptionSessionService
            .Connect()
            .Filter(transcriptionSession => transcriptionSession.CallId == callGroup.PrimaryCallParticipant?.CallId)
            .Transform(transcriptionSession => new TranscriptionSessionProxy(transcriptionSession))
            .DisposeMany()
            .ToCollection()
            .Select(transcriptionSessions => transcriptionSessions.FirstOrDefault())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.TranscriptionSessionProxy)
            .DisposeWith(_cleanUp);

        // Observable of the duration of the call
        this.WhenAnyValue(x => x.CallGroupProxy.ConnectedTimestamp)
            .Where(_ => CallGroupProxy.CallConnected)
            .Select(connectedTimestamp =>
                Observable
                    .Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Select(_ => DateTime.Now - connectedTimestamp))
            .Switch()
            .ToPropertyEx(this, x => x.CallDuration)
            .DisposeWith(_cleanUp);

        // Observable of the call direction image
        this.WhenAnyValue(x => x.CallGroupProxy.IsOutbound)
            .Select(GetCallDirectionImage)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallDirectionImage)
            .DisposeWith(_cleanUp);

        // Observable of the door line camera image
        this.WhenAnyValue(x => x.CallGroupProxy.PrimaryCallParticipantProxy.DoorLineCamUrl)
            .Where(url => !string.IsNullOrEmpty(url))
            .Select(url =>
                Observable
                    .Interval(TimeSpan.FromSeconds(1))
                    .SelectMany(_ => GetDoorCameraImageAsync(url))
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .WhereNotNull())
            .Switch()
            .ToPropertyEx(this, x => x.DoorLineCamImage)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    ///     Gets the proxy object for the call group associated with this view model.
    /// </summary>
    public CallGroupProxy CallGroupProxy { get; private set; }

    /// <summary>
    ///     Gets the view model for the selected action menu.
    /// </summary>
    public DisposableReactiveObject? SelectedActionMenuViewModel =>
        (SelectedCallActionViewModel as ISelectableAction)?.MenuViewModel;

    /// <summary>
    ///     Gets a read-only collection of call participants' view models.
    /// </summary>
    public ReadOnlyObservableCollection<CallParticipantViewModel> CallParticipantViewModels =>
        _callParticipantViewModels;

    /// <summary>
    ///     Gets a read-only collection of call conference participants' view models.
    /// </summary>
    public ReadOnlyObservableCollection<CallParticipantViewModel> CallConferenceParticipantViewModels =>
        _callConferenceParticipantViewModels;

    /// <summary>
    ///     Gets the read-only collection of visible call action view models.
    /// </summary>
    public ReadOnlyObservableCollection<CallActionViewModel> VisibleCallActionViewModels =>
        _visibleCallActionViewModels;

    /// <summary>
    ///     Gets the call direction image source.
    /// </summary>
    [ObservableAsProperty]
    public ImageSource? CallDirectionImage { get; }

    /// <summary>
    ///     Gets the door line camera image source.
    /// </summary>
    [ObservableAsProperty]
    public ImageSource? DoorLineCamImage { get; }

    /// <summary>
    ///     Gets the call duration.
    /// </summary>
    [ObservableAsProperty]
    public TimeSpan CallDuration { get; }

    /// <summary>
    ///     Gets the transcription session proxy.
    /// </summary>
    [ObservableAsProperty]
    public TranscriptionSessionProxy? TranscriptionSessionProxy { get; }

    /// <summary>
    ///     Gets or sets the selected call action view model.
    /// </summary>
    public ICallActionViewModel? SelectedCallActionViewModel
    {
        get => _selectedCallActionViewModel;
        // SelectedActionMenuViewModel has no storage of its own, so it is raised on every set,
        // even when the selection did not change.
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedCallActionViewModel, value);
            this.RaisePropertyChanged(nameof(SelectedActionMenuViewModel));
        }
    }

    /// <summary>
    ///     Creates the call actions.
    /// </summary>
    /// <returns>List of call actions.</returns>
    private List<CallActionViewModel> CreateCallActions() =>
    [
        new CallbackOnBusyActionViewModel(CallGroupProxy),
        new ConferenceActionViewModel(CallGroupProxy),
        new ConferenceConsultActionViewModel(CallGroupProxy),
        new ExtrasActionViewModel(CallGroupProxy),
        new InquiryActionViewModel(CallGroupProxy),
        new QueueQueryActionViewModel(CallGroupProxy),
        new RedirectActionViewModel(CallGroupProxy),
        new RedirectConsultActionViewModel(CallGroupProxy),
        new TranscriptionActionViewModel(CallGroupProxy),
        new VoicemailActionViewModel(CallGroupProxy)
    ];

    /// <summary>
    ///     Filters the participants.
    /// </summary>
    /// <param name="callState">The call state to filter.</param>
    /// <returns>A function to filter call participants based on their call state.</returns>
    private Func<CallParticipant, bool> FilterParticipants(OneHubCallState callState) =>
        callParticipant => callState is not (OneHubCallState.HangupDoorline or OneHubCallState.ComfortFunctionForDoorTalk)
                           || callParticipant.CallState != OneHubCallState.Hangup;

    /// <summary>
    ///     Resolves the number to name asynchronously.
    /// </summary>
    /// <param name="callParticipant">The call participant.</param>
    /// <returns>The resolved call participant.</returns>
    private async Task<CallParticipant> ResolveNumberToNameAsync(CallParticipant callParticipant)
    {
        // Participants that already have a name skip the contact lookup. The participant object is
        // changed in place, not copied.
        if(callParticipant.PeerName.HasName())
        {
            return callParticipant;
        }

        // The contact lookup uses only the converted number; the other two outputs are discarded.
        _phoneNumberConverterService.ConvertPhoneNumber(callParticipant.PeerNumber, PhoneNumberSource.Call,
            out _, out _, out string? convertedPeerNumber);

        string? peerName = await _contactResolverService.ResolveNumberToNameAsync(convertedPeerNumber);
        // A null or empty lookup result leaves PeerName as it was.
        if(!string.IsNullOrEmpty(peerName))
        {
            callParticipant.PeerName = peerName;
        }

        return callParticipant;
    }

    /// <summary>
    ///     Gets the call direction image based on whether the call is outbound.
    /// </summary>
    /// <param name="isOutBound">A flag indicating; if the call is outbound.</param>
    /// <returns>The image source for the call direction.</returns>
    private static ImageSource GetCallDirectionImage(bool isOutBound) =>
        ImageManager.GetImageSource(isOutBound ? "outgoing_call.svg" : "incoming_call.svg", ImageCategory.Calls);

    /// <summary>
    ///     Gets the door camera image asynchronously.
    /// </summary>
    /// <param name="doorLineCamUrl">The door camera URL.</param>
    /// <returns>The door camera image.</returns>
    private static async Task<ImageSource> GetDoorCameraImageAsync(string doorLineCamUrl) =>
        await Task.Run(() => DoorCamReader.GetImageFromUrl(doorLineCamUrl, string.Empty, string.Empty));

    /// <summary>
    ///     Releases the unmanaged resources used by the Model and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">If true, releases both managed and unmanaged resources; otherwise, only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Subscriptions are stopped first, which also disposes the participant view models through
        // DisposeMany, before the actions and the proxy they observe are disposed. The proxy is
        // set to null, so any use after disposal throws.
        if(!_disposed)
        {
            if(disposing)
            {
                _cleanUp?.Dispose();

                foreach(CallActionViewModel callActionViewModel in _callActionViewModels)
                {
                    callActionViewModel.Dispose();
                }

                _callActionViewModels.Clear();

                CallGroupProxy?.Dispose();
                CallGroupProxy = null!;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
