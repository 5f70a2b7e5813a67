/*
 * Sets the user's chat presence automatically from idle time, screen saver, session lock, office
 * calendar state and NEON meetings, next to presence the user sets by hand. Detector and calendar
 * callbacks only record their state and enqueue CheckAutoAwayConditionAsync on the inherited
 * AsyncQueue, whose HandleQueuedObjectAsync awaits each queued delegate. Meeting changes enqueue
 * their own handler. The fields _isAutoAway and _lastCustomChatPresenceMessage tell whether Away
 * was set by this service and which message to restore when it is lifted. A meeting turns
 * telephony DND on unless it was already on, and its end turns off only the DND it set.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using NLog;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.UI.Services.Status
{
    /// <summary>
    /// Provides auto state methods.
    /// </summary>
    public class StatusService : AsyncQueue<Func<Task>>, IStatusService
    {
        #region Private fields
        private readonly Logger _logger;
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IOneHubPresenceService _oneHubPresenceService;
        private readonly IChatService _chatService;

        private readonly IAuthenticationService _authenticationService;
        private readonly IOneHubConnectionService _oneHubConnectionService;

        private bool _disposed;
        private readonly IDisposable _idleChangedSubscribe;
        private readonly IDisposable _screenSaverRunningChangedSubscribe;
        private readonly IDisposable _screenSaverSecureChangedSubscribe;
        private readonly IDisposable _windowsSessionLockedChangedSubscribe;
        private readonly IDisposable _officeCalenderStateChangedSubscribe;

        /// <summary>
        /// The three detectors are created and owned here, and are disposed in Dispose.
        /// </summary>
        private readonly IdleStateDetector _idleStateDetector;
        private readonly ScreenSaverDetector _screenSaverDetector;
        private readonly WindowsSessionDetector _windowsSessionDetector;

        /// <summary>
        /// Last value from the office calendar callback, read by CheckAutoAwayConditionAsync.
        /// </summary>
        private bool _isOfficeCalendarBusy;
        private bool _isNeonMeetingRunning;
        /// <summary>
        /// DND state read when a meeting starts. At the meeting's end it decides whether DND is
        /// switched back off.
        /// </summary>
        private bool _lastTelephonyDndBeforeNeonMeeting;
        /// <summary>
        /// True only while Away was set by SetAutoAwayAsync. It separates automatic Away from Away
        /// chosen by the user.
        /// </summary>
        private bool _isAutoAway;
        /// <summary>
        /// Message last set through SetChatPresenceAsync. It is restored after auto-away ends and
        /// after a meeting ends.
        /// </summary>
        private string? _lastCustomChatPresenceMessage;
        #endregion

        /// <summary>
        /// Occurs when the windows session active changes.<br/>
        /// True when session is active, false otherwise.
        /// </summary>
        public IObservable<bool> WindowsSessionActiveChanged => _windowsSessionDetector.WindowsSessionActiveChanged;

        /// <summary>
        /// The setter ignores an unchanged value, stores the new one at once and queues the meeting
        /// handling with that value. Each queued run therefore handles its own transition, even if
        /// the property changes again before it runs.
        /// </summary>
        public bool IsNeonMeetingRunning
        {
            get { return _isNeonMeetingRunning; }
            set
            {
                if (value == _isNeonMeetingRunning)
                {
                    return;
                }

                _logger.Debug( $"{nameof(IsNeonMeetingRunning)}: {_isNeonMeetingRunning} -> {value}");
                _isNeonMeetingRunning = value;
                Enqueue(() => SetAutoStatesWhenInNeonMeetingAsync(value));
            }
        }
        /// <summary>
        /// Set by the session lock callback. The auto-away check does not read it; it asks the
        /// session detector directly.
        /// </summary>
        public bool IsWindowsSessionLocked { get; set; }

        /// <summary>
        /// Initializes new instance of <see cref="StatusService"/>.
        /// </summary>
        public StatusService(
            IAuthenticationService? authenticationService = null,
            IOneHubConnectionService? connectionService = null,
            IOneHubMeService? oneHubMeService = null,
            IOneHubPresenceService? oneHubPresenceService = null,
            IChatService? chatService = null,
            IWcfService? wcfService = null
            ) : base(queueCapacity: 50)
        {
            _logger = NLogConfigurator.GetLogger4CurrentClass();

            _idleStateDetector = new();
            _screenSaverDetector = new();
            _windowsSessionDetector = new();

            _oneHubConnectionService = connectionService ?? Splat.Locator.Current.GetService<IOneHubConnectionService>()!;
            _authenticationService = authenticationService ?? Splat.Locator.Current.GetService<IAuthenticationService>()!;
            _oneHubMeService = oneHubMeService ?? Splat.Locator.Current.GetService<IOneHubMeService>()!;
            _oneHubPresenceService = oneHubPresenceService ?? Splat.Locator.Current.GetService<IOneHubPresenceService>()!;
            _chatService = chatService ?? Splat.Locator.Current.GetService<IChatService>()!;
            // Used only to subscribe to calendar changes and not kept as a field.
            wcfService ??= Splat.Locator.Current.GetService<IWcfService>()!;

            // Each subscription is stored so that Dispose can release it.
            _idleChangedSubscribe = _idleStateDetector?.IsIdleChanged.Subscribe(OnIdleChanged);
            _screenSaverRunningChangedSubscribe = _screenSaverDetector?.IsScreenSaverRunningChanged.Subscribe(OnScreenSaverRunningChanged);
            _screenSaverSecureChangedSubscribe = _screenSaverDetector?.IsScreenSaverSecureChanged.Subscribe(OnScreenSaverSecureChanged);
            _windowsSessionLockedChangedSubscribe = _windowsSessionDetector?.WindowsSessionLockedChanged.Subscribe(OnWindowsSessionLockedChanged);
            _officeCalenderStateChangedSubscribe = wcfService?.IsOfficeCalenderStateChanged.Subscribe(OnOfficeCalenderStateChanged);
        }


        /// <summary>
        /// Sets the presence state <see cref="XmppPresenceState"/> and sets the presence message<see cref="string"/>.
        /// </summary>
        public async Task SetChatPresenceAsync(XmppPresenceState xmppPresenceState, string? customChatPresenceMessage)
        {
            _logger.Trace($"");

            // A manual choice ends any auto-away. With the flag cleared, a later check treats Away
            // as chosen by the user and leaves it alone. Example: the user picks Away, _isAutoAway
            // becomes false, and CheckAutoAwayConditionAsync returns at the Away test. The message
            // is kept so it can be restored later.
            _isAutoAway = false;
            _lastCustomChatPresenceMessage = customChatPresenceMessage;
            // The state is set before the message, and both calls receive the custom message.
            await SetPresenceStateAsync(xmppPresenceState, customChatPresenceMessage);
            await SetPresenceMessageAsync(customChatPresenceMessage);
        }

        public void UpdateIdleTime()
        {
            bool isAutoAwayIdleEnabled = SettingsManager.Settings.AutoAwayIdle;
            int autoAwayIdleSeconds = SettingsManager.Settings.AutoAwayIdleSeconds;

            // The threshold comes from settings. With idle auto-away disabled, the detector gets
            // 0.
            _idleStateDetector.IdleTimeSeconds = isAutoAwayIdleEnabled
                                                    ? autoAwayIdleSeconds
                                                    : 0;
        }

        #region Handle call backs
        /// <summary>
        /// Every callback below records its value where needed and then queues a fresh auto-away
        /// check instead of changing presence directly.
        /// </summary>
        private void OnOfficeCalenderStateChanged(bool isBusy)
        {
            _isOfficeCalendarBusy = isBusy;
            _logger.Trace($"{isBusy}");

            Enqueue(CheckAutoAwayConditionAsync);
        }
        private void OnIdleChanged(bool isIdle)
        {
            _logger.Trace($"{isIdle}");

            Enqueue(CheckAutoAwayConditionAsync);
        }
        private void OnScreenSaverRunningChanged(bool isScreenSaverRunning)
        {
            _logger.Trace($"{isScreenSaverRunning}");

            Enqueue(CheckAutoAwayConditionAsync);
        }

        /// <summary>
        /// The secure flag is not stored; a change only queues a new check.
        /// </summary>
        private void OnScreenSaverSecureChanged(bool isScreenSaverSecure)
        {
            Enqueue(CheckAutoAwayConditionAsync);
        }
        private void OnWindowsSessionLockedChanged(bool isWindowsSessionLocked)
        {
            IsWindowsSessionLocked = isWindowsSessionLocked;
            _logger.Trace($"{isWindowsSessionLocked}");

            Enqueue(CheckAutoAwayConditionAsync);
        }
        #endregion

        #region Neon meeting
        private async Task SetAutoStatesWhenInNeonMeetingAsync(bool isInNeonMeeting)
        {
            // Without both services, meeting changes have no effect.
            if (_oneHubMeService is null || _oneHubPresenceService is null)
            {
                return;
            }

            if (isInNeonMeeting)
            {
                // The meeting message is set first, even if no user is available afterwards.
                await SetPresenceMessageAsync(LocalizationResource.AutoAwayReasonNeonMeeting);

                OneHubUser? oneHubUser = _oneHubMeService.User;
                if (oneHubUser is null)
                {
                    return;
                }

                // Reads the user's own presence to remember the DND state from before the meeting.
                OneHubUserPresenceState? ownPresenceState = await _oneHubPresenceService.SubscribeUserPresenceStateAsync(oneHubUser.Id);
                _lastTelephonyDndBeforeNeonMeeting = ownPresenceState.DoNotDisturb;
                // DND that was already on is left as it is, and the end branch will not clear it.
                if (_lastTelephonyDndBeforeNeonMeeting)
                {
                    // user had already DND by him selves
                    return;
                }
                _logger.Debug("Set telephony DND for NEON meeting");
                await _oneHubMeService.SetDoNotDisturbAsync(true);
            }
            else
            {
                // Only DND that meeting start switched on is switched off again.
                if (!_lastTelephonyDndBeforeNeonMeeting)
                {
                    // user had already no DND by him self -> reset DND
                    _logger.Debug("Reset telephony DND after NEON meeting");
                    await _oneHubMeService.SetDoNotDisturbAsync(false);
                }
                // Restores the user's message and re-runs the auto-away check, which was skipped
                // during the meeting.
                await SetPresenceMessageAsync(_lastCustomChatPresenceMessage);
                await CheckAutoAwayConditionAsync();
            }
        }
        #endregion

        private async Task CheckAutoAwayConditionAsync()
        {
            if (_oneHubMeService is null || _oneHubPresenceService is null)
            {
                return;
            }

            // A running meeting takes priority, so auto-away neither sets nor clears Away.
            if (IsNeonMeetingRunning)
            {
                return;
            }

            OneHubUser? oneHubUser = _oneHubMeService.User;
            if (oneHubUser is null)
            {
                return;
            }

            OneHubUserPresenceState? ownPresenceState = await _oneHubPresenceService.SubscribeUserPresenceStateAsync(oneHubUser.Id);
            if (ownPresenceState is null)
            {
                return;
            }

            OneHubChatState chatState = ownPresenceState.ChatState;
            // Presence the user chose is left alone: DND, Xa, or Away not set by this service.
            // Away with _isAutoAway true goes on so it can be refreshed or cleared.
            if (chatState == OneHubChatState.Dnd ||
                chatState == OneHubChatState.Xa ||
                (chatState == OneHubChatState.Away && !_isAutoAway))
            {
                return;
            }

            // Priority order: a busy calendar with its own message comes first, then idle, screen
            // saver or lock with the general auto-away message. Example: calendar busy and user
            // idle together set the calendar message.
            if (SettingsManager.Settings.AutoAwayOutlookMeeting &&
                _isOfficeCalendarBusy)
            {
                await SetAutoAwayAsync(SettingsManager.Settings.AutoPresenceOutlookMeetingMessage);
            }
            else if ((SettingsManager.Settings.AutoAwayIdle && _idleStateDetector.IsIdle) ||
                     (SettingsManager.Settings.AutoAwayScreenSaver && _screenSaverDetector.IsScreenSaverRunning) ||
                     (SettingsManager.Settings.AutoAwayComputerLocked && _windowsSessionDetector.WindowsSessionLocked))
            {
                await SetAutoAwayAsync(SettingsManager.Settings.AutoAwayMessage);
            }
            else if (_isAutoAway)
            {
                await ClearAutoAwayAsync();
            }
        }
        private async Task ClearAutoAwayAsync()
        {
            _logger.Trace($"");

            // Returns to Online and restores the message from before auto-away.
            _isAutoAway = false;
            await SetPresenceStateAsync(XmppPresenceState.Online, _lastCustomChatPresenceMessage);
            await SetPresenceMessageAsync(_lastCustomChatPresenceMessage);
        }
        private async Task SetAutoAwayAsync(string? autoAwayMessage)
        {
            _logger.Trace($"");

            // Marked as automatic before the state changes, so later checks may clear it.
            _isAutoAway = true;
            await SetPresenceStateAsync(XmppPresenceState.Away, autoAwayMessage);
            await SetPresenceMessageAsync(autoAwayMessage);
        }

        #region Chat services
        /// <summary>
        /// Sets the presence message<see cref="string"/>.
        /// </summary>
        public async Task SetPresenceMessageAsync(string? chatPresenceMessage)
        {
            // Without the Me service, the message is not sent.
            if (_oneHubMeService is null)
            {
                return;
            }

            _logger.Debug($"{chatPresenceMessage}");
            await _oneHubMeService.SetChatPresenceMessageAsync(chatPresenceMessage);
        }

        private async Task SetPresenceStateAsync(XmppPresenceState xmppPresenceState, string? chatPresenceMessage)
        {
            if (_chatService is null)
            {
                return;
            }

            _logger.Debug($"{xmppPresenceState}");
            // The result of SetOwnPresenceAsync is discarded.
            _ = await _chatService.SetOwnPresenceAsync(xmppPresenceState, chatPresenceMessage);
        }
        #endregion

        #region AsyncQueue
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            // Runs the queued delegate and awaits it, so each state change finishes inside this
            // call.
            await queuedObject();
        }
        #endregion

        /// <inheritdoc cref="IDisposable.Dispose()"/>
        protected override void Dispose(bool disposing)
        {
            // Subscriptions are released before the detectors they listen to. base.Dispose runs on
            // every call, including repeated ones.
            if (!_disposed)
            {
                if (disposing)
                {
                    // dispose subscriptions
                    _idleChangedSubscribe?.Dispose();
                    _screenSaverRunningChangedSubscribe?.Dispose();
                    _screenSaverSecureChangedSubscribe?.Dispose();
                    _windowsSessionLockedChangedSubscribe?.Dispose();
                    _officeCalenderStateChangedSubscribe?.Dispose();

                    // dispose detectors
                    _idleStateDetector?.Dispose();
                    _screenSaverDetector?.Dispose();
                    _windowsSessionDetector?.Dispose();
                }
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
