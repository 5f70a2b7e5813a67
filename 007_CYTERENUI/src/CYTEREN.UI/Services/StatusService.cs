/*
 * Keeps the user's chat presence and telephony do-not-disturb in step with machine activity: idle
 * time, screen saver, Windows session lock, Office calendar busy state and a meeting flag.
 * Detector and calendar events are not acted on in the handler itself. Each handler enqueues
 * CheckAutoAwayConditionAsync on the inherited async queue, and HandleQueuedObjectAsync awaits
 * each queued delegate. Auto-away sets Away with a configured message and records that it did so.
 * This lets it later restore Available and the message the user last chose. While the meeting flag
 * is set, the auto-away check does nothing, and a change of session activity triggers a silent
 * login or a logout.
 */
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;
using Splat;
using CYTEREN.Domain.Models.Ce.CeMessage;
using CYTEREN.Domain.Models.Ce.Prov;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Chat.Interfaces;
using CYTEREN.Domain.Services.Config.Interfaces;
using CYTEREN.Domain.Services.Config.Repository.Interfaces;
using CYTEREN.Domain.Services.Prov.Interfaces;
using CYTEREN.Domain.Services.Telephony.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.Services
{
	/// <summary>
	/// status service
	/// </summary>
	public class StatusService : AsyncQueue<Func<Task>>, IStatusService
	{
		#region Fields

		private readonly NLog.Logger _logger;

		private readonly IUciUserStateService _uciUserStateService;

		private readonly IChatService _chatService;

		private readonly IUciConnectionService _uciConnectionService;

		private bool _disposed;

		private readonly IDisposable _idleChangedSubscribe;

		private readonly IDisposable _screenSaverRunningChangedSubscribe;

		private readonly IDisposable _screenSaverSecureChangedSubscribe;

		private readonly IDisposable _windowsSessionLockedChangedSubscribe;

		private readonly IDisposable _windowsSessionActiveChangedSubscribe;

		private readonly IDisposable _officeCalenderStateChangedSubscribe;

		private readonly IdleStateDetector _idleStateDetector;

		private readonly ScreenSaverDetector _screenSaverDetector;

		private readonly WindowsSessionDetector _windowsSessionDetector;

		private bool _isOfficeCalendarBusy;

		/// <summary>
		/// Backing field for IsNeonMeetingRunning. While it is true, CheckAutoAwayConditionAsync
		/// returns without changing presence.
		/// </summary>
		private bool _isNeonMeetingRunning;

		/// <summary>
		/// Telephony DND as read when a meeting starts. If it was already on, the meeting leaves
		/// DND and the message alone, and at the meeting's end DND is switched off only when it was
		/// off before.
		/// </summary>
		private bool _lastTelephonyDndBeforeNeonMeeting;

		/// <summary>
		/// True only while this service has set Away itself. Only then does a cleared condition
		/// restore Available, so presence the user picked by hand is not overwritten.
		/// </summary>
		private bool _isAutoAway;

		/// <summary>
		/// Message last chosen through SetChatPresenceAsync. It is put back whenever an automatic
		/// message is removed, and may be null.
		/// </summary>
		private string? _lastCustomChatPresenceMessage;

		/// <summary>
		/// Mirrors the lock event. CheckAutoAwayConditionAsync reads the detector's own
		/// WindowsSessionLocked rather than this field.
		/// </summary>
		private bool _isWindowsSessionLocked;

		#endregion

		#region Properties


		public bool IsNeonMeetingRunning
		{
			get => _isNeonMeetingRunning;
			set
			{
				if (value == _isNeonMeetingRunning)
				{
					return;
				}

				_isNeonMeetingRunning = value;

				// The flag changes at once, but the DND and message work is queued and its task is
				// discarded.
				_ = Enqueue(() => SetAutoStatesWhenInNeonMeetingAsync(value));
			}
		}

		public bool IsWindowsSessionLocked
		{
			get => _isWindowsSessionLocked;
			set
			{
				if (value == _isWindowsSessionLocked)
				{
					return;
				}

				_isWindowsSessionLocked = value;
			}
		}

		#endregion

		#region Ctor

		/// <summary>
		/// status service ctor
		/// </summary>
		/// <param name="uciUserStateService"></param>
		/// <param name="chatService"></param>
		/// <param name="uciConnectionService"></param>
		/// <param name="wcfService"></param>
		public StatusService(
			IUciUserStateService? uciUserStateService = null,
			IChatService? chatService = null,
			IUciConnectionService? uciConnectionService = null,
			IWcfService? wcfService = null)
		{
			_logger = NLogConfigurator.GetLogger4CurrentClass();
			_idleStateDetector = new IdleStateDetector();
			_screenSaverDetector = new ScreenSaverDetector();
			_windowsSessionDetector = new WindowsSessionDetector();

			// Each dependency may be injected. Otherwise it is resolved from the Splat locator.
			_uciUserStateService = uciUserStateService ?? Locator.Current.GetService<IUciUserStateService>()!;
			_chatService = chatService ?? Locator.Current.GetService<IChatService>()!;
			_uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>()!;
			// The WCF service is only used for the calendar subscription below and is not kept in
			// a field.
			wcfService ??= Locator.Current.GetService<IWcfService>()!;

			// Queueing is begun before any subscription, so events raised right after subscribing
			// can already be enqueued.
			BeginQueueing();

			_idleChangedSubscribe = _idleStateDetector?.IsIdleChanged.Subscribe(OnIdleChanged);
			_screenSaverRunningChangedSubscribe =
				_screenSaverDetector?.IsScreenSaverRunningChanged.Subscribe(OnScreenSaverRunningChanged);
			_screenSaverSecureChangedSubscribe =
				_screenSaverDetector?.IsScreenSaverSecureChanged.Subscribe(OnScreenSaverSecureChanged);
			_windowsSessionLockedChangedSubscribe =
				_windowsSessionDetector?.WindowsSessionLockedChanged.Subscribe(OnWindowsSessionLockedChanged);
			_windowsSessionActiveChangedSubscribe = _windowsSessionDetector?.WindowsSessionActiveChanged.Subscribe(OnWindowsSessionActiveChanged);

			_officeCalenderStateChangedSubscribe = wcfService
				?.IsOfficeCalenderStateChanged.Subscribe(OnOfficeCalenderStateChanged);
		}

		#endregion

		#region Public Methods
		
		/// <summary>
		/// Applies a manual choice directly, not through the queue. Clearing _isAutoAway means a
		/// later check never resets this state to Available. The check can still switch to Away
		/// again while an away condition holds.
		/// </summary>
		public async Task SetChatPresenceAsync(XmppPresenceState xmppPresenceState, string? customChatPresenceMessage)
		{
			_logger.Trace(@"");

			_isAutoAway = false;
			_lastCustomChatPresenceMessage = customChatPresenceMessage;

			await SetPresenceStateAsync(xmppPresenceState);
			await SetPresenceMessageAsync(customChatPresenceMessage);
		}

		public void UpdateIdleTime()
		{
			var enabled = SettingsManager.Settings.AutoAwayIdle;
			var seconds = SettingsManager.Settings.AutoAwayIdleSeconds;
			
			// Writes the configured seconds, for example 300, when idle auto-away is enabled, and
			// 0 otherwise.
			_idleStateDetector.IdleTimeSeconds = enabled ? seconds : 0;
		}
		#endregion

		#region Private Methods

		#region Idle, Screen Saver, Windows Session and Office Calendar Event and Change Handlers

		private void OnOfficeCalenderStateChanged(bool isBusy)
		{
			// Stored before enqueueing, so the queued check sees the new busy state.
			_isOfficeCalendarBusy = isBusy;

			_logger.Trace($@"{isBusy}");

			_ = Enqueue(CheckAutoAwayConditionAsync);
		}

		private void OnIdleChanged(bool isIdle)
		{
			_logger.Trace($@"{isIdle}");

			_ = Enqueue(CheckAutoAwayConditionAsync);
		}
		
		private void OnScreenSaverRunningChanged(bool isScreenSaverRunning)
		{
			_logger.Trace($@"{isScreenSaverRunning}");

			_ = Enqueue(CheckAutoAwayConditionAsync);
		}

		private void OnScreenSaverSecureChanged(bool isScreenSaverSecure)
		{
			// Only triggers a re-check, because the check reads the screen saver detector state
			// itself.
			_ = Enqueue(CheckAutoAwayConditionAsync);
		}
		
		private void OnWindowsSessionLockedChanged(bool isWindowsSessionLocked)
		{
			IsWindowsSessionLocked = isWindowsSessionLocked;

			_logger.Trace($@"{isWindowsSessionLocked}");

			_ = Enqueue(CheckAutoAwayConditionAsync);
		}

		/// <summary>
		/// Not queued: login or logout is called directly from the event.
		/// </summary>
		private void OnWindowsSessionActiveChanged(bool isWindowsSessionActive)
		{
			_logger.Trace($@"Windows session active: {isWindowsSessionActive}");

			if (isWindowsSessionActive)
			{
				_logger.Info(@"Try silent login");

				_uciConnectionService?.SilentLogin();
			}
			else
			{
				_logger.Info(@"Logout");

				_uciConnectionService?.Logout(false);
			}
		}

		#endregion

		#region Auto Status Setting

		/// <summary>
		/// On meeting start, saves the current DND and, if DND was off, turns it on with the
		/// meeting message. On meeting end, undoes that and re-runs the away check, since checks
		/// during the meeting returned early.
		/// </summary>
		private async Task SetAutoStatesWhenInNeonMeetingAsync(bool isInNeonMeeting)
		{
			if (_uciUserStateService == null)
			{
				return;
			}

			if (isInNeonMeeting)
			{
				var userState = await _uciUserStateService.GetOwnUserStateAsync() ?? new();
				_lastTelephonyDndBeforeNeonMeeting = userState.DoNotDisturb;
				
				if (_lastTelephonyDndBeforeNeonMeeting)
				{
					return;
				}

				await _uciUserStateService.SetTelephonyDndAsync(true);
				await SetPresenceMessageAsync(LocalizationResource.AutoAwayReasonNeonMeeting);
				return;
			}

			if (!_lastTelephonyDndBeforeNeonMeeting)
			{
				// DND that was already on before the meeting stays on.
				await _uciUserStateService.SetTelephonyDndAsync(false);				
			}

			await ClearAutoPresenceMessageAsync();
			await CheckAutoAwayConditionAsync();
		}

		/// <summary>
		/// Conditions are tried in priority order: busy calendar, then idle, screen saver or locked
		/// session, then clearing an earlier auto-away. Example: with Outlook auto-away enabled, a
		/// busy calendar and an idle machine, the calendar message is used.
		/// </summary>
		private async Task CheckAutoAwayConditionAsync()
		{
			if (_uciUserStateService == null)
			{
				return;
			}

			if (IsNeonMeetingRunning)
			{
				return;
			}

			// A null user state becomes a default instance, so the switch still runs.
			var userState = await _uciUserStateService.GetOwnUserStateAsync() ?? new();
			var chatPresence = userState.ChatPresence;

			switch (chatPresence)
			{
				// Unavailable, do-not-disturb and invisible presences are never changed by
				// auto-away.
				case XmppPresenceState.Unavailable:
				case XmppPresenceState.DoNotDisturb:
				case XmppPresenceState.Invisible:
					return;

				default:
					if (SettingsManager.Settings.AutoAwayOutlookMeeting && _isOfficeCalendarBusy)
					{
						await SetAutoAwayAsync(SettingsManager.Settings.AutoPresenceOutlookMeetingMessage);
					}
					else if (SettingsManager.Settings.AutoAwayIdle && _idleStateDetector.IsIdle ||
					SettingsManager.Settings.AutoAwayScreenSaver && _screenSaverDetector.IsScreenSaverRunning ||
					SettingsManager.Settings.AutoAwayComputerLocked && _windowsSessionDetector.WindowsSessionLocked)
					{
						await SetAutoAwayAsync(SettingsManager.Settings.AutoAwayMessage);
					}
					else if (_isAutoAway)
					{
						await ClearAutoAwayAsync();
					}

					break;
			}
		}

		private async Task ClearAutoAwayAsync()
		{
			_logger.Trace(@"");

			// Reset first, so later checks no longer treat presence as automatic.
			_isAutoAway = false;

			// State is set before the message, the same order SetAutoAwayAsync uses.
			await SetPresenceStateAsync(XmppPresenceState.Available);
			await ClearAutoPresenceMessageAsync();
		}

		private async Task SetAutoAwayAsync(string? autoAwayMessage)
		{
			_logger.Trace(@"");

			_isAutoAway = true;

			await SetPresenceStateAsync(XmppPresenceState.Away);
			await SetPresenceMessageAsync(autoAwayMessage);
		}

		private async Task ClearAutoPresenceMessageAsync()
		{
			// Restores the user's own message instead of blanking it. This may send null when none
			// was set.
			await SetPresenceMessageAsync(_lastCustomChatPresenceMessage);
		}

		#endregion

		#region Status Setting Helper

		/// <summary>
		/// Does nothing when no user state service is available.
		/// </summary>
		private async Task SetPresenceMessageAsync(string? chatPresenceMessage)
		{
			if (_uciUserStateService == null)
			{
				return;
			}

			_logger.Debug(chatPresenceMessage ?? @"");
			await _uciUserStateService.SetChatPresenceMessageAsync(chatPresenceMessage);
		}

		private async Task SetPresenceStateAsync(XmppPresenceState xmppPresenceState)
		{
			// Does nothing when no chat service is available.
			if (_chatService == null)
			{
				return;
			}

			_logger.Debug($@"{xmppPresenceState}");
			await _chatService.SetOwnPresenceAsync(xmppPresenceState);
		}

		#endregion

		#endregion

		#region Dispose

		protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
		{
			// Each queued item is a delegate, and awaiting it here runs one presence update.
			await queuedObject();
		}

		public override void Dispose()
		{
			// The guard keeps subscriptions and detectors from being disposed twice. Subscriptions
			// are released before their detectors, while base.Dispose runs on every call.
			if (!_disposed)
			{
				_idleChangedSubscribe?.Dispose();
				_screenSaverRunningChangedSubscribe?.Dispose();
				_screenSaverSecureChangedSubscribe?.Dispose();
				_windowsSessionLockedChangedSubscribe?.Dispose();
				_windowsSessionActiveChangedSubscribe?.Dispose();
				_officeCalenderStateChangedSubscribe?.Dispose();
				_idleStateDetector?.Dispose();
				_screenSaverDetector?.Dispose();
				_windowsSessionDetector?.Dispose();
				_disposed = true;
			}

			base.Dispose();
		} 

		#endregion
	}
}
