/*
 * Base class for floating call manager actions whose IsVisible value is recomputed from a call
 * group's state. The constructor reads the licence permission once, then subscribes to CallState
 * and PrimaryCallParticipantProxy. Each change of either value runs the subclass's
 * DetermineVisibility, and the result is pushed into IsVisible on a background scheduler.
 * Subclasses supply Index, Command and the visibility rule. The subscription lives in _cleanUp
 * until Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Capability;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions
{
    public abstract class CallActionViewModel : DisposableReactiveObject, ICallActionViewModel
    {
        private bool _disposed;
        /// <summary>
        /// Holds the IsVisible subscription; disposing it stops visibility updates.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public abstract int Index { get; }

        public abstract ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Command { get; }

        /// <summary>
        /// WhenAnyValue emits the current values as soon as the base constructor subscribes, so the
        /// first call happens before any subclass constructor body has run; overrides must rely
        /// only on their arguments.
        /// </summary>
        protected abstract bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy);

        protected IOneHubCapabilityService OneHubCapabilityService { get; }

        public bool HasLicence { get; }

        [ObservableAsProperty] public bool IsVisible { get; }

        public virtual bool RequiresLicence => true;

        public CallGroupProxy CallGroupProxy { get; }

        protected CallActionViewModel(
            CallGroupProxy callGroupProxy,
            IOneHubMeService? oneHubMeService = null,
            IOneHubCapabilityService? oneHubCapabilityService = null,
            IScheduler? scheduler = null)
        {
            OneHubCapabilityService = ValidateUtils.EnsureService(oneHubCapabilityService);
            oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);

            CallGroupProxy = callGroupProxy;
            // Read once at construction, so a later change of the permission does not update
            // HasLicence.
            HasLicence = oneHubMeService.IsPermissionGranted("uci_autoprovisioning");

            // Fires on subscription and again whenever either property changes, passing both
            // current values together.
            CallGroupProxy.WhenAnyValue(x => x.CallState, x => x.PrimaryCallParticipantProxy,
                    (callState, callParticipantProxy) => new { callState, callParticipantProxy })
                .Select(x => DetermineVisibility(x.callState, x.callParticipantProxy))
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .ToPropertyEx(this, x => x.IsVisible)
                .DisposeWith(_cleanUp);
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes repeat calls skip disposing again, while base.Dispose is still
            // called every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
