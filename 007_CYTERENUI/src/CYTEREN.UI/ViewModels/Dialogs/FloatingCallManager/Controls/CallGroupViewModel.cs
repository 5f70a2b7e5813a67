/*
 * Presents one call group in a floating call manager by wrapping a CallGroup in a CallGroupProxy
 * and turning the proxy's observable properties and participant change sets into bindable UI
 * state. Participant streams get their names resolved through a phone number converter and a WCF
 * lookup, are wrapped in participant view models and are bound on the main scheduler. The call
 * state and the primary participant drive the state image, the state text and the offered group
 * actions, and picking an action either runs it at once or yields an action menu. Once the call is
 * connected, a one-second timer updates the call duration, and a door-line camera URL starts
 * one-second image polling. Dispose releases all subscription fields and then the proxy.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Calls;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Resources;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;
using CYTEREN.Utils;
using Splat;

#endregion

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls;

public class CallGroupViewModel : DisposableReactiveObject
{
    private readonly IWcfService _wcfService;
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;

    private readonly ReadOnlyObservableCollection<CallParticipantViewModel> _callParticipantViewModels;
    private readonly ReadOnlyObservableCollection<CallParticipantViewModel> _callConferenceParticipantViewModels;
    /// <summary>
    /// Read once in the constructor from the "uci_autoprovisioning" permission, so the offered
    /// actions do not follow a later permission change.
    /// </summary>
    private readonly bool _hasPremiumLicence;

    private bool _disposed;
    /// <summary>
    /// Replaced whenever a new connected timestamp arrives, and the old timer is disposed first so
    /// only one timer feeds CallDuration.
    /// </summary>
    private IDisposable? _callDurationSubscribe;
    /// <summary>
    /// Replaced whenever a new non-empty camera URL arrives, and the previous poll is disposed
    /// first.
    /// </summary>
    private IDisposable? _doorLineCamImageSubscribe;
    private readonly IDisposable _callParticipantSubscribe;
    private readonly IDisposable _callConferenceParticipantSubscribe;
    private readonly IDisposable _connectedTimestampSubscribe;
    private readonly IDisposable _callStateImageSubscribe;
    private readonly IDisposable _callStateTextSubscribe;
    private readonly IDisposable _callGroupActionSubscribe;
    private readonly IDisposable _callGroupActionMenuSubscribe;
    private readonly IDisposable _primaryCallParticipantSubscribe;

    public ReadOnlyObservableCollection<CallParticipantViewModel> CallParticipantViewModels => _callParticipantViewModels;

    public ReadOnlyObservableCollection<CallParticipantViewModel>
        CallConferenceParticipantViewModels => _callConferenceParticipantViewModels;

    public CallGroupProxy CallGroupProxy { get; private set; }

    /// <summary>
    /// Setting this, usually from the view, feeds CreateOrExecuteAction through the subscription
    /// built in the constructor.
    /// </summary>
    [Reactive]
    public CallGroupActionViewModel? SelectedCallGroupActionViewModel { get; set; }

    [ObservableAsProperty]
    public ImageSource? CallStateImage { get; }

    [ObservableAsProperty]
    public ImageSource? DoorLineCamImage { get; }

    [ObservableAsProperty]
    public string? CallStateText { get; }

    [ObservableAsProperty]
    public TimeSpan CallDuration { get; }

    [ObservableAsProperty]
    public List<CallGroupActionViewModel>? CallGroupActionViewModels { get; }

    [ObservableAsProperty]
    public CallGroupActionMenuViewModel? CallGroupActionMenuViewModel { get; }

    /// <summary>
    /// Any dependency passed as null is taken from the Splat locator. A supplied scheduler replaces
    /// both the task pool and the main thread scheduler, so the whole pipeline can run on a single
    /// test scheduler.
    /// </summary>
    public CallGroupViewModel(
        CallGroup callGroup,
        IUciConnectionService? uciConnectionService = null,
        IWcfService? wcfService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IScheduler? scheduler = null)
    {
        // Used only for the permission check below and not kept as a field.
        uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();

        _wcfService = wcfService ?? Locator.Current.GetService<IWcfService>();
        _phoneNumberConverterService = phoneNumberConverterService ??
                                       Locator.Current.GetService<IPhoneNumberConverterService>();

        CallGroupProxy = new CallGroupProxy(callGroup);
        _hasPremiumLicence = uciConnectionService.IsPermissionGranted("uci_autoprovisioning");

        // Emits a new predicate on each call state change, and DynamicData's Filter with an
        // observable predicate then re-checks every participant against it.
        var filter = this.WhenValueChanged(x => x.CallGroupProxy.UciCallState)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Select(FilterParticipants);

        // Order matters: participants are filtered, given resolved names, wrapped, and only then
        // moved to the main scheduler before Bind, because the UI observes the bound collection.
        // DisposeMany disposes each view model when it is removed or when this subscription ends.
        _callParticipantSubscribe = CallGroupProxy
            .ConnectParticipants()
            .Filter(filter)
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(callParticipant => new CallParticipantViewModel(
                CallGroupProxy,
                new CallParticipantProxy(callParticipant)))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _callParticipantViewModels)
            .DisposeMany()
            .Subscribe();

        // Same pipeline as the participant list but with no state filter, so every conference
        // participant is shown.
        _callConferenceParticipantSubscribe = CallGroupProxy
            .ConnectConferenceParticipants()
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(callParticipant => new CallParticipantViewModel(
                CallGroupProxy,
                new CallParticipantProxy(callParticipant)))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _callConferenceParticipantViewModels)
            .DisposeMany()
            .Subscribe();

        // CallConnected is checked at the moment the timestamp changes, so a timestamp change that
        // arrives while the call is not connected is ignored and any running timer keeps going.
        _connectedTimestampSubscribe = this
            .WhenAnyValue(x => x.CallGroupProxy.ConnectedTimestamp)
            .Where(_ => CallGroupProxy.CallConnected)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(connectedTimestamp =>
            {
                _callDurationSubscribe?.Dispose();

                // Interval does not emit at once, so the first duration appears after one second.
                // If the call connected at 10:00:00, the tick at 10:01:05 yields 00:01:05,
                // measured against the local clock.
                _callDurationSubscribe = Observable.Interval(TimeSpan.FromSeconds(1),
                        scheduler ?? RxApp.TaskpoolScheduler)
                    .Select(_ => DateTime.Now - connectedTimestamp)
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .ToPropertyEx(this, x => x.CallDuration);
            });

        // The image depends on direction as well as state, so either change recomputes it.
        _callStateImageSubscribe = this
            .WhenAnyValue(x => x.CallGroupProxy.UciCallState, x => x.CallGroupProxy.IsOutbound)
            .Select(CallUtils.GetCallStateImage)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallStateImage);

        _callStateTextSubscribe = this
            .WhenAnyValue(x => x.CallGroupProxy.UciCallState)
            .Select(CallUtils.GetCallStateText)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallStateText);

        // The selector runs again when either the call state or the primary participant changes.
        _callGroupActionSubscribe = this.WhenAnyValue(
                x => x.CallGroupProxy.UciCallState,
                x => x.CallGroupProxy.PrimaryCallParticipantProxy,
                SelectGroupActions)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallGroupActionViewModels);

        // The initial null selection yields a null menu.
        _callGroupActionMenuSubscribe = this.WhenAnyValue(x => x.SelectedCallGroupActionViewModel)
            .Select(CreateOrExecuteAction)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallGroupActionMenuViewModel);

        // A null or empty URL is dropped here, so it neither starts nor stops polling.
        _primaryCallParticipantSubscribe = this.WhenAnyValue(
            x => x.CallGroupProxy.PrimaryCallParticipantProxy)
            .Select(x => x.DoorLineCamUrl)
            .Where(doorLineCamUrl => !string.IsNullOrEmpty(doorLineCamUrl))
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(doorLineCamUrl =>
            {
                _doorLineCamImageSubscribe?.Dispose();

                // SelectMany runs each fetch as its own task, so a fetch slower than one second
                // can overlap the next. Null images are dropped, so the last good frame stays on
                // screen.
                _doorLineCamImageSubscribe = Observable.Interval(TimeSpan.FromSeconds(1))
                    .SelectMany(_ => GetDoorCameraImageAsync(doorLineCamUrl!))
                    .WhereNotNull()
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .ToPropertyEx(this, x => x.DoorLineCamImage);
            });
    }

    /// <summary>
    /// The returned predicate captures the group state. In a held conference, whether held locally
    /// or remotely, participants whose own state is CallHeld are hidden, and in every other state
    /// all participants pass.
    /// </summary>
    private Func<CallParticipant, bool> FilterParticipants(UciCallState uciCallState)
    {
        return callParticipant =>
        {
            switch (uciCallState)
            {
                case UciCallState.CallHeldConference or UciCallState.CallHeldConferenceRemote:
                    return callParticipant.UciCallState != UciCallState.CallHeld;
            }

            return true;
        };
    }

    /// <summary>
    /// Returns the same instance, possibly with PeerName set, and skips the lookup when a name is
    /// already present. The third out value from the converter is the number sent to the WCF
    /// lookup, always with the IncomingCall source. An empty or null result leaves PeerName
    /// unchanged.
    /// </summary>
    private async Task<CallParticipant> ResolveNumberToNameAsync(CallParticipant callParticipant)
    {
        if (callParticipant.PeerName.HasName())
        {
            return callParticipant;
        }

        _phoneNumberConverterService.ConvertPhoneNumber(
            callParticipant.PeerNumber,
            PhoneNumberSource.IncomingCall,
            out _,
            out _,
            out var resolvePhoneNumber);

        var name = await _wcfService.ResolveNumberToNameAsync(resolvePhoneNumber);

        if (!string.IsNullOrEmpty(name))
        {
            callParticipant.PeerName = name;
        }

        return callParticipant;
    }

    /// <summary>
    /// Reads the group flags from the current proxy, not from the emitted values, so only state and
    /// primary participant changes trigger a recalculation.
    /// </summary>
    private List<CallGroupActionViewModel>? SelectGroupActions(
        UciCallState uciCallState,
        CallParticipantProxy primaryCallParticipantProxy)
    {
        var callGroupProxy = CallGroupProxy;
        var isConsultationCall = callGroupProxy.IsConsultationCall;
        var isConferenceAdmin = callGroupProxy.IsConferenceAdmin;
        var isDoorLineCall = primaryCallParticipantProxy.IsDoorLineCall;
        // A primary participant with a jabber id counts as a customer unless it is a door line. A
        // door-line participant that has a jabber id therefore gives isCustomerCall false and
        // isDoorLineCall true.
        var isCustomerCall = !string.IsNullOrEmpty(primaryCallParticipantProxy.PeerJabberId) && !isDoorLineCall;

        return CallUtils.SelectGroupActions(
            uciCallState,
            isCustomerCall,
            isConsultationCall,
            isConferenceAdmin,
            isDoorLineCall,
            _hasPremiumLicence);
    }

    /// <summary>
    /// Transfer and Consultation run immediately and return null, so no menu opens. Any other
    /// action builds a menu for the primary participant's proxy taken from the filtered list, and
    /// that proxy is null when the participant is filtered out.
    /// </summary>
    private CallGroupActionMenuViewModel? CreateOrExecuteAction(CallGroupActionViewModel? callGroupActionViewModel)
    {
        if (callGroupActionViewModel is null)
        {
            return null;
        }

        var primaryCallParticipant = CallGroupProxy.PrimaryCallParticipantProxy.CallParticipant;

        switch (callGroupActionViewModel.ParticipantAction)
        {
            case ParticipantAction.Transfer or ParticipantAction.Consultation:
            {
                CallUtils.CreateInstantAction(primaryCallParticipant, callGroupActionViewModel.ParticipantAction)?.Action();
                return null;
            }

            default:
                return CallUtils.CreateActionMenu(
                    GetCallParticipantProxy(primaryCallParticipant),
                    callGroupActionViewModel.ParticipantAction);
        }
    }

    /// <summary>
    /// Matches by CallParticipantId against the view models currently bound, which are the
    /// state-filtered ones, and returns null when none matches.
    /// </summary>
    private CallParticipantProxy? GetCallParticipantProxy(CallParticipant callParticipant) =>
        _callParticipantViewModels.FirstOrDefault(x =>
            x.CallParticipantProxy.CallParticipantId.Equals(callParticipant.CallParticipantId)
        )?.CallParticipantProxy;

    /// <summary>
    /// Task.Run moves the image fetch off the polling thread.
    /// </summary>
    private async Task<ImageSource?> GetDoorCameraImageAsync(string doorLineCamUrl)
    {
        return await Task.Run(() => WebViewUtils.GetImageFromUrl(doorLineCamUrl, string.Empty, string.Empty));
    }

    /// <summary>
    /// The _disposed flag makes repeated calls harmless. Managed cleanup happens only when
    /// disposing is true, and the base class is always called.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _callDurationSubscribe?.Dispose();
                _doorLineCamImageSubscribe?.Dispose();
                _callParticipantSubscribe?.Dispose();
                _callConferenceParticipantSubscribe?.Dispose();
                _connectedTimestampSubscribe?.Dispose();
                _callStateImageSubscribe?.Dispose();
                _callStateTextSubscribe?.Dispose();
                _callGroupActionSubscribe?.Dispose();
                _callGroupActionMenuSubscribe?.Dispose();
                _primaryCallParticipantSubscribe?.Dispose();
                // The proxy is disposed after all subscriptions that read it have been stopped.
                CallGroupProxy?.Dispose();
                CallGroupProxy = null!;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
