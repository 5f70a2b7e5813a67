/*
 * Turns the current user's presence data and the enabled call-redirect settings into bindable
 * properties for the view. The constructor wraps the given UciUserState in a UciUserStateProxy and
 * builds one reactive pipeline per exposed property, each watching a proxy value through
 * WhenAnyValue. Each pipeline moves its result onto the supplied scheduler, or onto the UI main
 * thread when none is given, before it reaches the property. Redirect settings from the redirect
 * service are filtered again whenever a setting's enabled state changes, and the results are bound
 * into a read-only collection. Dispose ends every pipeline and then releases the proxy.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels
{
    public class OwnPresenceViewModel : CYTEREN.UI.Models.DisposableReactiveObject
    {
        #region Dependency Injection

        /// <summary>
        /// Used only to fetch avatar images by hash in GetImageSourceOfHashAsync.
        /// </summary>
        private readonly IUciCallService _uciCallService;

        #endregion

        #region Declaration

        private bool _disposed;
        /// <summary>
        /// Each subscription handle is kept so Dispose can end its pipeline.
        /// </summary>
        private readonly IDisposable _uciRedirectSettingsSubscribe;
        private readonly IDisposable _avatarImageSubscribe;
        private readonly IDisposable _telephonyStateTextSubscribe;
        private readonly IDisposable _chatPresenceTextSubscribe;
        private readonly IDisposable _chatPresenceImageSubscribe;
        private readonly IDisposable _telephonyStateSubscribe;
        private readonly IDisposable _chatPresenceMessageSubscribe;
        private readonly IDisposable _isUnavailableSubscribe;
        private readonly IDisposable _doNotDisturbSubscribe;
        private readonly IDisposable _isRedirectSubscribe;
        /// <summary>
        /// Not readonly so Dispose can clear it; the WhenAnyValue expressions reach its properties
        /// through this field, so property changes on the proxy drive every pipeline.
        /// </summary>
        private UciUserStateProxy _uciUserStateProxy;
        /// <summary>
        /// Filled by Bind in the constructor and holds only the settings whose IsEnabled is true.
        /// </summary>
        private readonly ReadOnlyObservableCollection<UciRedirectSetting> _uciRedirectSettings;
        /// <summary>
        /// ReactiveUI.Fody generates the backing for these getters, and each is assigned by the
        /// matching ToPropertyEx call in the constructor.
        /// </summary>
        [ObservableAsProperty] public ImageSource AvatarImage { get; }
        [ObservableAsProperty] public string TelephonyStateText { get; }
        [ObservableAsProperty] public string ChatPresenceText { get; }
        [ObservableAsProperty] public ImageSource ChatPresenceImage { get; }
        [ObservableAsProperty] public TelephonyUserState TelephonyState { get; }
        [ObservableAsProperty] public string ChatPresenceMessage { get; }
        [ObservableAsProperty] public bool IsUnavailable { get; }
        [ObservableAsProperty] public bool DoNotDisturb { get; }
        [ObservableAsProperty] public bool IsRedirect { get; }
        public ReadOnlyObservableCollection<UciRedirectSetting> UciRedirectSettings => _uciRedirectSettings;
        #endregion

        #region Logger

        private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

        #endregion

        /// <summary>
        /// A service argument that is null is resolved from the Splat locator, and a null scheduler
        /// falls back to RxApp.MainThreadScheduler.
        /// </summary>
        public OwnPresenceViewModel(UciUserState uciUserState, IUciCallService uciCallService = null, IUciRedirectService uciRedirectService = null, IScheduler scheduler = null)
        {
            _uciCallService = uciCallService ?? Locator.Current.GetService<IUciCallService>();

            uciRedirectService ??= Locator.Current.GetService<IUciRedirectService>();

            _uciUserStateProxy = new UciUserStateProxy(uciUserState);

            // AutoRefreshOnObservable re-runs the filter whenever a setting raises
            // IsEnabledChanged, so toggling a setting adds it to or removes it from the bound
            // list; ObserveOn comes before Bind so the collection changes on the scheduler's
            // thread.
            _uciRedirectSettingsSubscribe = uciRedirectService
                .Connect()
                .AutoRefreshOnObservable(x => x.IsEnabledChanged)
                .Filter(uciRedirectSetting => uciRedirectSetting.IsEnabled)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _uciRedirectSettings)
                .Subscribe();

            // Every new AvatarHash starts an asynchronous lookup. The lookup swallows its own
            // errors, so a failed fetch yields the default avatar and does not end the stream.
            _avatarImageSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.AvatarHash)
                .SelectMany(GetImageSourceOfHashAsync)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.AvatarImage);

            // The TelephonyState enum value is passed to EnumUtils.TryGetEnumDescription to
            // produce the display text.
            _telephonyStateTextSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.TelephonyState)
                .Select(EnumUtils.TryGetEnumDescription)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.TelephonyStateText);

            _chatPresenceTextSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.ChatPresence)
                .Select(EnumUtils.TryGetEnumDescription)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ChatPresenceText);

            // Reads the same ChatPresence source as the text pipeline above, but maps it to an
            // icon through StatusUtils.
            _chatPresenceImageSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.ChatPresence)
                .Select(xmppPresenceState => StatusUtils.GetChatPresenceImage(xmppPresenceState))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ChatPresenceImage);

            _telephonyStateSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.TelephonyState)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.TelephonyState);

            _chatPresenceMessageSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.ChatPresenceMessage)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ChatPresenceMessage);

            // IsUnavailable is true only when the telephony state is NoPhone; every other state
            // yields false.
            _isUnavailableSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.TelephonyState)
                .Select(telephonyUserState => telephonyUserState == TelephonyUserState.NoPhone)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsUnavailable);

            _doNotDisturbSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.DoNotDisturb)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.DoNotDisturb);

            // IsRedirect follows the proxy's RedirectAlways flag directly.
            _isRedirectSubscribe = this.WhenAnyValue(x => x._uciUserStateProxy.RedirectAlways)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsRedirect);
        }

        /// <summary>
        /// Returns an image in every case. Any exception from the call service is logged, and a
        /// null result, whether returned or caused by the exception, is replaced with
        /// ImageManager's default avatar requested with false.
        /// </summary>
        private async Task<ImageSource> GetImageSourceOfHashAsync(string avatarHash)
        {
            ImageSource avatarImage = null;

            try
            {
                avatarImage = await _uciCallService.GetImageSourceOfHashAsync(avatarHash);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return avatarImage ?? ImageManager.GetAvatarImageSource(false);
        }

        #region IDisposable

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. Managed resources are released only
        /// when disposing is true, and the base Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _uciRedirectSettingsSubscribe?.Dispose();
                    _avatarImageSubscribe?.Dispose();
                    _telephonyStateTextSubscribe?.Dispose();
                    _chatPresenceTextSubscribe?.Dispose();
                    _chatPresenceImageSubscribe?.Dispose();
                    _telephonyStateSubscribe?.Dispose();
                    _chatPresenceMessageSubscribe?.Dispose();
                    _isUnavailableSubscribe?.Dispose();
                    _doNotDisturbSubscribe?.Dispose();
                    _isRedirectSubscribe?.Dispose();
                    // The proxy is disposed after all subscriptions, so no pipeline still observes
                    // it when it is released.
                    _uciUserStateProxy?.Dispose();
                    _uciUserStateProxy = null;
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }


        #endregion
    }
}
