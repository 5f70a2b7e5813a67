/*
 * Shows the signed-in user's own presence. Connection status changes are throttled and turned into
 * a presence subscription for the current user. On the UI scheduler, the result either replaces
 * the presence state proxy or marks the existing proxy unavailable. Telephony text, chat text and
 * image, and the unavailable flag are derived from that proxy, and the offline flag from the raw
 * connection stream. The avatar reloads when the current user's avatar hash changes, and enabled
 * root redirects are bound into a read-only collection. Every pipeline is added to one
 * CompositeDisposable released on Dispose, and an injected scheduler replaces both the task pool
 * and main thread schedulers.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Services.Avatars.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.OwnPresence
{
    public class OwnPresenceViewModel : DisposableReactiveObject
    {
        #region Fields
        /// <summary>
        /// Set on the first Dispose call so the cleanup runs once.
        /// </summary>
        private bool _disposed;
        private readonly IOneHubUserService _oneHubUserService;
        private readonly IAvatarService _avatarService;
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IOneHubPresenceService _oneHubPresenceService;
        #endregion // Fields

        #region Properties and Indexers
        /// <summary>
        /// Set only by UpdatePresence; it starts the avatar pipeline, and its Id is used when
        /// avatar bytes must be fetched.
        /// </summary>
        [Reactive]
        private UserDetails? Presence { get; set; }

        /// <summary>
        /// Replaced on each connected result, with the previous instance disposed first; on
        /// disconnect it is modified in place instead.
        /// </summary>
        [Reactive]
        public OneHubPresenceStateProxy? PresenceStateProxy { get; set; }

        [ObservableAsProperty]
        public ImageSource? AvatarImage { get; }

        [ObservableAsProperty]
        public string? TelephonyStateText { get; }

        [ObservableAsProperty]
        public string? ChatPresenceText { get; }

        [ObservableAsProperty]
        public ImageSource? ChatPresenceImage { get; }

        [ObservableAsProperty]
        public bool IsTelephonyUnavailable { get; }

        [ObservableAsProperty]
        public bool IsOffline { get; }

        /// <summary>
        /// Filled by the binding built in the constructor: only redirects of root type whose
        /// Enabled flag is true.
        /// </summary>
        public ReadOnlyObservableCollection<OneHubRedirect> Redirects => _redirects;
        #endregion // Properties and Indexers

        #region Construction and Disposal
        public OwnPresenceViewModel(
            IOneHubConnectionService? oneHubConnectionService = null,
            IOneHubUserService? oneHubUserService = null,
            IOneHubMeService? oneHubMeService = null,
            IOneHubPresenceService? oneHubPresenceService = null,
            IOneHubRedirectService? oneHubRedirectService = null,
            IAvatarService? avatarService = null,
            IScheduler? scheduler = null
        )
        {
            // Services not passed in are taken from the Splat locator.
            _oneHubUserService = oneHubUserService ?? Locator.Current.GetService<IOneHubUserService>()!;
            _avatarService = avatarService ?? Locator.Current.GetService<IAvatarService>()!;
            _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
            _oneHubPresenceService = ValidateUtils.EnsureService(oneHubPresenceService);

            oneHubConnectionService ??= Locator.Current.GetService<IOneHubConnectionService>()!;
            oneHubRedirectService ??= Locator.Current.GetService<IOneHubRedirectService>()!;

            // Throttle passes only the last status of a burst once 250 ms pass without a new one,
            // and SelectMany runs the async lookup. WhereNotNull drops cases that give no result:
            // no known user, no presence state, or a disconnect before any proxy exists.
            oneHubConnectionService.ServicesConnectionStatusChanged
                .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
                .SelectMany(CreateConnectionPresenceResult)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe((ConnectionPresenceResult connectionPresenceResult) =>
                {
                    // Connected builds a fresh proxy from the subscribed state; any other result
                    // is a disconnect and downgrades the current proxy.
                    if (connectionPresenceResult.IsConnected)
                    {
                        UpdatePresence(connectionPresenceResult.UserDetails);
                        return;
                    }
                    SetPresenceUnavailable();
                })
                .DisposeWith(_cleanUp);

            // Not throttled, so IsOffline follows every status at once; it reads false until the
            // first status arrives.
            oneHubConnectionService.ServicesConnectionStatusChanged
                .Select(telephonyUserState => !telephonyUserState.Connected)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsOffline, initialValue: false)
                .DisposeWith(_cleanUp);

            IObservable<IChangeSet<OneHubRedirect, string>> rootRedirectsSource =
                oneHubRedirectService
                    .Connect()
                    .Filter(x => x.RedirectType == OneHubRedirectType.Root);
            // AutoRefreshOnObservable re-runs the Enabled filter whenever a redirect raises
            // EnabledChanged, so toggling it adds or removes the item without the source changing.
            Func<OneHubRedirect, IObservable<bool>> filterChangeTrigger = redirect => redirect.EnabledChanged;
            // The 25 is DynamicData's reset threshold: a change set larger than that resets the
            // bound collection instead of applying the changes one by one.
            rootRedirectsSource
                .AutoRefreshOnObservable(filterChangeTrigger)
                .Filter(redirect => redirect.Enabled)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _redirects, 25)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Switch drops the previous user's AvatarChanged stream whenever Presence is replaced,
            // so only hashes from the current user reach GetAvatarAsync. No image appears until
            // AvatarChanged emits.
            this.WhenAnyValue(vm => vm.Presence)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Select(userDetails => userDetails.User.AvatarChanged.SelectMany(GetAvatarAsync))
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.AvatarImage)
                .DisposeWith(_cleanUp);

            // The property chain emits when the proxy is replaced and, if the proxy raises change
            // notifications, when TelephonyState changes on it; SetPresenceUnavailable relies on
            // the second case.
            this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
                .Select(telephonyUserState => telephonyUserState.GetEnumDescription())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.TelephonyStateText)
                .DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x.PresenceStateProxy.ChatState)
                .Select(chatPresence => chatPresence.GetEnumDescription())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ChatPresenceText)
                .DisposeWith(_cleanUp);

            // Uses the same chat state as ChatPresenceText but maps it to an image instead of a
            // description.
            this.WhenAnyValue(x => x.PresenceStateProxy.ChatState)
                .Select(xmppPresenceState => StatusUtils.GetChatPresenceImage(xmppPresenceState, true))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ChatPresenceImage)
                .DisposeWith(_cleanUp);

            // True only for OneHubTelephonyState.Unavailable; every other state gives false.
            this.WhenAnyValue(x => x.PresenceStateProxy.TelephonyState)
                .Select(telephonyUserState => telephonyUserState == OneHubTelephonyState.Unavailable)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsTelephonyUnavailable)
                .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// When connected, the current user must already be known; the user's own presence state is
        /// then subscribed by Id, and a missing state yields null. A disconnect only yields a
        /// result once a proxy exists, and any other status yields null.
        /// </summary>
        private async Task<ConnectionPresenceResult?> CreateConnectionPresenceResult(Domain.Services.Connection.Models.OneHubServicesConnectionStatus servicesConnectionStatus)
        {
            if (servicesConnectionStatus.Connected)
            {
                Domain.Services.User.Models.OneHubUser? meUser = _oneHubMeService.User;
                if (meUser is null)
                {
                    return null;
                }
                Domain.Services.Presence.Models.OneHubUserPresenceState? presenceState = await _oneHubPresenceService.SubscribeUserPresenceStateAsync(meUser.Id);
                return presenceState is null
                    ? null
                    : new ConnectionPresenceResult(true, new UserDetails(meUser, presenceState, string.Empty));
            }
            if (servicesConnectionStatus.Disconnected && this.PresenceStateProxy is not null)
            {
                return new ConnectionPresenceResult(false, null);
            }
            return null;
        }

        /// <summary>
        /// Null details are ignored. Presence is set before the proxy swap, and the old proxy is
        /// disposed before the new one wraps the incoming state.
        /// </summary>
        private void UpdatePresence(Domain.Services.Common.UserDetails? userDetails)
        {
            if (userDetails == null)
            {
                return;
            }
            this.Presence = userDetails;
            this.PresenceStateProxy?.Dispose();
            this.PresenceStateProxy = new OneHubPresenceStateProxy(userDetails.PresenceState);
        }

        /// <summary>
        /// Changes the existing proxy instead of replacing it, so Presence and the avatar stay as
        /// they are while the derived text and flags update through the property chains. Before any
        /// proxy exists this does nothing.
        /// </summary>
        private void SetPresenceUnavailable()
        {
            if (PresenceStateProxy is null)
            {
                return;
            }
            PresenceStateProxy.TelephonyState = OneHubTelephonyState.Unavailable;
            PresenceStateProxy.ChatState = OneHubChatState.Unavailable;
        }

        /// <summary>
        /// A cache hit on the hash is used directly; otherwise the bytes are fetched for the
        /// current user's Id and stored under the hash. Any exception is logged, and an exception,
        /// a missing avatar or a missing image all fall back to
        /// ImageManager.GetAvatarImageSource(false).
        /// </summary>
        private async Task<ImageSource?> GetAvatarAsync(string avatarHash)
        {
            ImageSource? avatarImage = null;
            try
            {
                if (!_avatarService.TryGet(avatarHash, out Avatar? avatar))
                {
                    byte[]? avatarImageBytes = await _oneHubUserService.GetAvatarAsync(Presence!.Id);
                    avatar = await _avatarService.AddAsync(avatarHash, avatarImageBytes);
                }

                avatarImage = avatar?.Image;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return avatarImage ?? ImageManager.GetAvatarImageSource(false);
        }

        /// <summary>
        /// Releases the subscriptions and the current presence state proxy.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release managed resources.
        /// </param>
        /// <created>13.08.2025</created>
        /// <changed>27.08.2025</changed>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Subscriptions are released first, then the proxy currently held.
                    _cleanUp?.Dispose();
                    PresenceStateProxy?.Dispose();
                }

                _disposed = true;
            }

            // The base class is called on every call, including repeated ones after cleanup has
            // already run.
            base.Dispose(disposing);
        }
        #endregion // Construction and Disposal

        #region Fields
        /// <summary>
        /// Used only to log avatar loading failures.
        /// </summary>
        private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass()!;
        /// <summary>
        /// Holds every pipeline subscription created in the constructor.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new();
        /// <summary>
        /// Assigned through Bind(out) in the constructor and exposed as Redirects.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CYTEREN.Domain.Services.Redirect.Models.OneHubRedirect> _redirects;
        private readonly ImageSource? _forwardRedirectIcon;
        private readonly string? _forwardRedirectTooltip;
        private readonly string? _conditionalForwardRedirectTooltip;
        private readonly ImageSource? _notForwardRedirectIcon;
        private readonly bool _isTelephonyAvailable;
        private readonly bool _isStccApplicable;
        #endregion // Fields

    }
}
