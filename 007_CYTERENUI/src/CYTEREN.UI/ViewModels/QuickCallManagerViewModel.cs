/*
 * Drives a floating call-manager window and its two commands from the phone service's state. The
 * constructor wires all the reactive pipelines. Setting CalculatePosition asks the dialog service
 * to create the view. The window is shown only while that view exists, a call is active and the
 * visibility flag is set. Each primary call group is wrapped in a proxy whose connect timestamp
 * drives a one-second duration ticker, and the hang-up and mute commands choose a phone-service
 * call from the proxy's state and conference role. Dispose tears down the pipelines, the current
 * proxy and both commands.
 */
using Microsoft.Win32;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Various;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Utils;

namespace CYTEREN.UI.ViewModels
{
    public class QuickCallManagerViewModel : DisposableReactiveObject, IActivatableViewModel
    {
        private bool _disposed;
        private readonly IPhoneService _phoneService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Holds the constructor's pipeline subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new();

        private bool _isFloatingCallManagerVisible;

        [Reactive]
        public bool IsFloatingCallManagerVisible
        {
            get => _isFloatingCallManagerVisible;
            set => this.RaiseAndSetIfChanged(ref _isFloatingCallManagerVisible, value);
        }

        private NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        private bool _isCallActive;

        [Reactive]
        public bool IsCallActive
        {
            get => _isCallActive;
            set => this.RaiseAndSetIfChanged(ref _isCallActive, value);
        }

        /// <summary>
        /// Position callback for the floating view: a non-null value triggers view creation and is
        /// handed to the dialog service each time the view is shown.
        /// </summary>
        private Func<Point> _calculatePosition;

        [Reactive]
        public Func<Point> CalculatePosition
        {
            get => _calculatePosition;
            set => this.RaiseAndSetIfChanged(ref _calculatePosition, value);
        }

        public ViewModelActivator Activator { get; } = new();

        private ObservableAsPropertyHelper<bool> _isCallManagerCreatedHelper;

        [ObservableAsProperty]
        public bool IsCallManagerCreated => _isCallManagerCreatedHelper?.Value ?? default;

        private ObservableAsPropertyHelper<CallGroupProxy> _callGroupProxyHelper;

        [ObservableAsProperty]
        public CallGroupProxy CallGroupProxy => _callGroupProxyHelper?.Value ?? default;

        private ObservableAsPropertyHelper<int> _ongoingCallsCountHelper;

        [ObservableAsProperty]
        public int OngoingCallsCount => _ongoingCallsCountHelper?.Value ?? 0;


        private ObservableAsPropertyHelper<TimeSpan> _callDurationHelper;

        [ObservableAsProperty]
        public TimeSpan CallDuration => _callDurationHelper?.Value ?? default;

        public ReactiveCommand<Unit, Unit> CommandHangupCall { get; }

        public ReactiveCommand<Unit, Unit> CommandToggleMuteMicrophone { get; }

        /// <summary>
        /// Null dependencies are resolved through the Splat locator or EnsureService. A non-null
        /// scheduler replaces both the main-thread and the task-pool scheduler in every pipeline.
        /// </summary>
        public QuickCallManagerViewModel(IPhoneService phoneService = null, IDialogService dialogService = null, IWindowModeService windowModeService = null, IWindowInteropService windowInteropService = null, IScheduler scheduler = null)
        {
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            windowInteropService = windowInteropService.EnsureService();
            windowModeService = windowModeService.EnsureService();

            // Every non-null position callback makes TryCreateCallManagerView run on the main
            // thread, and its bool result becomes IsCallManagerCreated.
            this.WhenAnyValue(x => x.CalculatePosition)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Select(_dialogService.TryCreateCallManagerView)
                .ToPropertyEx(this, x => x.IsCallManagerCreated)
                .DisposeWith(_cleanUp);

            // The window should be shown only when all three flags are true. The 75 ms throttle
            // merges rapid changes: if IsCallActive and the visibility flag both turn true within
            // 75 ms, only one show follows. DistinctUntilChanged keeps repeated equal results from
            // calling show or hide twice.
            this.WhenAnyValue(x => x.IsCallManagerCreated, x => x.IsCallActive, x => x.IsFloatingCallManagerVisible)
                .Select(values => values.Item1 && values.Item2 && values.Item3)
                .Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler)
                .DistinctUntilChanged()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(ToggleFloatingCallManager)
                .DisposeWith(_cleanUp);

            // Each new ConnectedTimestamp starts a fresh one-second interval, and Switch drops the
            // previous ticker. Example: connected at 10:00:00 and a tick at 10:00:07 gives
            // 00:00:07. The first tick comes one second after the switch, and the difference is
            // taken against local DateTime.Now.
            this.WhenAnyValue(x => x.CallGroupProxy.ConnectedTimestamp)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Select(connectedTimestamp =>
                    Observable.Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
                        .Select(_ => DateTime.Now - connectedTimestamp))
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.CallDuration)
                .DisposeWith(_cleanUp);

            // The visibility flag is only ever raised here and only lowered on a window-mode
            // change. When a call ends, the window still hides, because IsCallActive turns false
            // in the combined condition above.
            _phoneService.IsCallActiveChanged
                .DistinctUntilChanged()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(isCallActive =>
                {
                    IsCallActive = isCallActive;
                    // a call arrives: the floating call manager opens as its toggle opens it
                    if (isCallActive && SettingsManager.Settings.ShowFloatingCallManagerOnCall)
                    {
                        IsFloatingCallManagerVisible = true;
                    }
                });

            // The proxy factory runs before ObserveOn, so it runs on the phone service's thread,
            // and each emission disposes the proxy it replaces.
            _phoneService.PrimaryCallGroupChanged
                .Select(CreateOrDisposeCallGroupProxy)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.CallGroupProxy)
                .DisposeWith(_cleanUp);

            _phoneService.OngoingCallsCountChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.OngoingCallsCount)
                .DisposeWith(_cleanUp);

            // Any window-mode change hides the floating manager. It comes back only when the next
            // call sets the flag again.
            windowModeService.WindowModeChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(_ => IsFloatingCallManagerVisible = false)
                .DisposeWith(_cleanUp);

            // Enables the mute command only while the current proxy reports that muting is
            // possible.
            var isMutePossiblePropertyObservable = this.WhenAnyValue(x => x.CallGroupProxy.IsMutePossible);

            CommandHangupCall = ReactiveCommand.CreateFromTask(HangupCallAsync);
            CommandToggleMuteMicrophone = ReactiveCommand.CreateFromTask(ToggleMuteMicrophone, isMutePossiblePropertyObservable);
        }

        /// <summary>
        /// Disposes the currently held proxy before its replacement is published. A null call group
        /// yields a null proxy.
        /// </summary>
        private CallGroupProxy CreateOrDisposeCallGroupProxy(CallGroup callGroup)
        {
            CallGroupProxy?.Dispose();
            return callGroup != null ? new CallGroupProxy(callGroup) : null;
        }

        /// <summary>
        /// True shows the view at the position given by CalculatePosition, and false hides it.
        /// </summary>
        private void ToggleFloatingCallManager(bool showFloatingCallManager)
        {
            _logger.Debug($"Show call manager: {showFloatingCallManager}");

            if (showFloatingCallManager)
            {
                _dialogService.ShowCallManagerView(CalculatePosition);
            }
            else
            {
                _dialogService.HideCallManagerView();
            }
        }

        /// <summary>
        /// Does nothing without a proxy. Connected calls go through the conference decision. Busy
        /// and BusyCallback states cancel the callback-on-busy request instead of hanging up. Every
        /// other state hangs up the primary participant.
        /// </summary>
        private async Task HangupCallAsync()
        {
            if (CallGroupProxy == null)
            {
                return;
            }

            switch (CallGroupProxy.CallState)
            {
                case Domain.Services.Call.Models.OneHubCallState.Connected:
                case Domain.Services.Call.Models.OneHubCallState.ConnectedActive:
                    await HangupConferenceCallAsync();
                    break;
                case Domain.Services.Call.Models.OneHubCallState.Busy:
                case Domain.Services.Call.Models.OneHubCallState.BusyCallback:
                    await _phoneService.RemoveCallbackOnBusyAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
                    break;
                default:
                    await _phoneService.HangupCallAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
                    break;
            }
        }

        /// <summary>
        /// If the primary participant is the user's own conference entry, an admin quits the
        /// conference and a non-admin leaves it. Otherwise an admin hangs up the conference, and
        /// anyone else hangs up the plain call.
        /// </summary>
        private async Task HangupConferenceCallAsync()
        {
            if (CallGroupProxy.PrimaryCallParticipantProxy.IsOwnConferenceParticipant)
            {
                if (CallGroupProxy.IsConferenceAdmin)
                {
                    await _phoneService.QuitConferenceCallAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
                }
                else
                {
                    await _phoneService.LeaveConferenceCallAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
                }
            }
            else if (CallGroupProxy.IsConferenceAdmin)
            {
                await _phoneService.HangupConferenceCallAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
            }
            else
            {
                await _phoneService.HangupCallAsync(CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
            }
        }

        /// <summary>
        /// Reads every value from the proxy up front, so later changes to CallGroupProxy cannot mix
        /// states within one toggle.
        /// </summary>
        private async Task ToggleMuteMicrophone()
        {
            if (CallGroupProxy == null)
            {
                return;
            }

            var callGroupId = CallGroupProxy.CallGroupId;
            var isConferenceAdmin = CallGroupProxy.IsConferenceAdmin;
            var isConferenceMuted = CallGroupProxy.IsMuted;
            var callParticipantProxy = CallGroupProxy.PrimaryCallParticipantProxy;
            var callParticipantId = callParticipantProxy.CallParticipantId;
            var isOwnConferenceParticipant = callParticipantProxy.IsOwnConferenceParticipant;
            var isParticipantMuted = callParticipantProxy.IsConferenceMuted;

            // Admins and the user's own conference participant toggle that participant's
            // conference mute; otherwise the whole group's mute is toggled. Example: an admin
            // whose participant is muted sends MuteToConferenceAsync(id, false).
            if (isConferenceAdmin || isOwnConferenceParticipant)
            {
                await _phoneService.MuteToConferenceAsync(callParticipantId, !isParticipantMuted);
            }
            else
            {
                await _phoneService.SetMuteAsync(callGroupId, !isConferenceMuted);
            }
        }

        /// <summary>
        /// The _disposed guard makes repeated calls harmless. The subscriptions end first, so the
        /// proxy pipeline cannot publish a new proxy after the current one is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp.Dispose();
                    CallGroupProxy?.Dispose();
                    CommandHangupCall?.Dispose();
                    CommandToggleMuteMicrophone?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
