namespace CYTEREN.UI.ViewModels.Controls
{
	using System;
	using System.Reactive;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Threading.Tasks;
	using Domain.Models.Uci.Lists;
	using Domain.Models.Various.Proxies.Lists.Filter;
	using Domain.Services.Audio;
	using Domain.Services.Uci.Interfaces;
	using Domain.Services.Various.Interfaces;
	using Domain.Services.Various.Proxies.Interfaces;
	using Domain.Services.Voicemail.Models;
	using Models;
	using NLog;
	using ReactiveUI.Fody.Helpers;
	using ReactiveUI;
	using SolvaRia.Utils.Utils;
	using Splat;
	using Utils;

	/// <summary>
	///     Represents a view model for the voice player.
	/// </summary>
	public class VoicePlayerViewModel : DisposableReactiveObject
	{
		/// <summary>
		///     The view model that provides the voicemail information.
		/// </summary>
		private readonly IRequireVoicePlayerViewModel _requireVoicePlayerViewModel;

		/// <summary>
		///     The voicemail list service.
		/// </summary>
		private readonly IVoicemailListService _voicemailListService;

		/// <summary>
		///     The uci voicemail list service.
		/// </summary>
		private readonly IUciVoicemailListService _uciVoicemailListService;

		/// <summary>
		///     The uci monitor list service.
		/// </summary>
		private readonly IUciMonitorListService _uciMonitorListService;

		/// <summary>
		///     The audio player service.
		/// </summary>
		private readonly IAudioPlayerService _audioPlayerService;

		private readonly Logger _logger=NLogConfigurator.GetLogger4CurrentClass();
		
		private bool disposed;

		/// <summary>
		///     Reference on the current time subscribe.
		/// </summary>
		private readonly IDisposable? _currentTimeSubscribe;

		/// <summary>
		///     Reference on the is playing subscribe.
		/// </summary>
		private readonly IDisposable? _isPlayingSubscribe;

		/// <summary>
		///     Reference on the total time subscribe.
		/// </summary>
		private readonly IDisposable? _totalTimeSubscribe;

		/// <summary>
		///     Reference on the remaining time subscribe.
		/// </summary>
		private readonly IDisposable? _remainingTime;

		/// <summary>
		///     Reference on the move voicemail subscribe.
		/// </summary>
		private readonly IDisposable? _playVoiceMoveSubscribe;

		/// <summary>
		///     Holds the current voicemail id.
		/// </summary>
		private string? _voicemailId;

		/// <summary>
		///     Holds a value indicating whether this instance is showing recorded call.
		/// </summary>
		private bool _isRecordedCall;

		/// <summary>
		///     Holds the current voicemail folder.
		/// </summary>
		private UciVoiceFolder? _currentUciVoicemailFolder;

		[Reactive] public bool IsLoadingVoicemail { get; set; }

		[Reactive] public double CurrentTime { get; set; }

		[ObservableAsProperty] public bool IsPlaying { get; } = default;

		[ObservableAsProperty] public double TotalTime { get; } = default;

		[ObservableAsProperty] public TimeSpan RemainingTime { get; } = default;

		public ReactiveCommand<Unit, VoicemailFolder?> CommandPlayVoice { get; }

		public ReactiveCommand<Unit, Unit> CommandPauseVoice { get; }

		public ReactiveCommand<double, Unit> CommandChangeVoiceTimePosition { get; }

		/// <summary>
		///     Initializes a new instance of the <see cref="VoicePlayerViewModel" /> class.
		/// </summary>
		/// <param name="requireVoicePlayerViewModel"> The require voice player view model. </param>
		/// <param name="voicemailListService"> The voicemail list service. </param>
		/// <param name="uciVoicemailListService"> The uci voicemail list service. </param>
		/// <param name="uciMonitorListService"> The uci monitor list service. </param>
		/// <param name="audioPlayerService"> The audio player service. </param>
		/// <param name="scheduler"> The scheduler on which to operate the subscriptions. </param>
		public VoicePlayerViewModel( //
			IRequireVoicePlayerViewModel requireVoicePlayerViewModel,
			IVoicemailListService? voicemailListService = null,
			IUciVoicemailListService? uciVoicemailListService = null,
			IUciMonitorListService? uciMonitorListService = null,
			IAudioPlayerService? audioPlayerService = null,
			IScheduler? scheduler = null)
		{
			// No Locator fallback here: a null service makes MoveVoicemailAsync call the uci
			// voicemail service directly.
			_voicemailListService = voicemailListService;
			_uciVoicemailListService = uciVoicemailListService ?? Locator.Current.GetService<IUciVoicemailListService>();
			_uciMonitorListService = uciMonitorListService ?? Locator.Current.GetService<IUciMonitorListService>();
			_audioPlayerService = audioPlayerService ?? Locator.Current.GetService<IAudioPlayerService>();
			_requireVoicePlayerViewModel = requireVoicePlayerViewModel;

			// If no audio player service is resolved, these subscriptions stay null; Dispose
			// tolerates that. Values are marshalled to the main-thread scheduler unless one is
			// injected, since bound properties change here.
			_currentTimeSubscribe = _audioPlayerService
				?.CurrentTimeChanged //
				.Select(x => x.TotalSeconds)
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Subscribe(x => CurrentTime = x);
			_isPlayingSubscribe = _audioPlayerService //
			   ?.IsPlayingChanged
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.ToPropertyEx(this, x => x.IsPlaying);
			_totalTimeSubscribe = _audioPlayerService //
				?.TotalTimeChanged //
				.Select(x => x.TotalSeconds)
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.ToPropertyEx(this, x => x.TotalTime);
			_remainingTime = _audioPlayerService //
			   ?.RemainingTimeChanged
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.ToPropertyEx(this, x => x.RemainingTime);
			 
			CommandPlayVoice = ReactiveCommand.CreateFromTask<VoicemailFolder?>(PlayVoiceAsync);
			CommandPauseVoice = ReactiveCommand.Create(PauseVoice);
			CommandChangeVoiceTimePosition = ReactiveCommand.Create<double>(ChangeVoiceTimePosition);
			// Every finished play execution triggers a move of the current entry. PlayVoiceAsync
			// returns null on every path, so the target is always Old.
			_playVoiceMoveSubscribe = CommandPlayVoice.Subscribe(MoveVoicemailAsync);
		}

		/// <summary>
		///     Plays the voice.
		/// </summary>
		private async Task<VoicemailFolder?> PlayVoiceAsync()
		{
			// A paused track is resumed rather than reloaded. The null result still reaches
			// MoveVoicemailAsync, so the current entry is moved even on resume.
			if (_audioPlayerService.TryResume())
			{
				return null;
			}

			IsLoadingVoicemail = true;
			try
			{
				// When no voicemail is selected, nothing is loaded and the stored id stays as it
				// was.
				if (!await TryUpdateVoiceMailInfoAsync())
				{
					IsLoadingVoicemail = false;
					return null;
				}

				var fileStream=_isRecordedCall //
					? await _uciMonitorListService.GetMonitorFileStreamAsync(_voicemailId!)
					: await _uciVoicemailListService.GetVoiceMailFileStreamAsync(_voicemailId!);
				// The loading flag covers only fetching the stream, not playback.
				IsLoadingVoicemail = false;
				_audioPlayerService.PlayAsync(fileStream).Await();
			}
			catch (Exception e)
			{
				_logger.Error(e);
				// Clearing the id makes the following move skip this entry after a failed load.
				_voicemailId = null;
			}
			return null;
		}

		private void PauseVoice()
		{
			_audioPlayerService.Pause();
		}

		private void ChangeVoiceTimePosition(double position)
		{
			_audioPlayerService.ChangePosition(position);
		}

		/// <summary>
		/// async void: nothing awaits this, so all failures must be caught inside.
		/// </summary>
		private async void MoveVoicemailAsync(VoicemailFolder? voicemailFolder)
		{
			// No move for a missing id, a recorded call, an unknown folder, or an entry already in
			// Trash.
			if (string.IsNullOrEmpty(_voicemailId))
			{
				return;
			}

			if (_isRecordedCall)
			{
				return;
			}

			if (_currentUciVoicemailFolder == null)
			{
				return;
			}

			if (_currentUciVoicemailFolder == UciVoiceFolder.Trash)
			{
				return;
			}

			// Mapping: Trash to Trash, InProgress to InProgress, any other folder to New, null to
			// Old.
			var voiceFolder = UciVoiceFolder.New;

			if (voicemailFolder != null)
			{
				voiceFolder = voicemailFolder switch
				{
					VoicemailFolder.Trash => UciVoiceFolder.Trash,
					VoicemailFolder.InProgress => UciVoiceFolder.InProgress,
					_ => voiceFolder
				};
			}
			else
			{
				voiceFolder = UciVoiceFolder.Old;
			}

			try
			{
				if (_voicemailListService == null) //
				{
					await _uciVoicemailListService.MoveVoiceMailListEntryAsync(_voicemailId, voiceFolder);
					return;
				}

				await _voicemailListService.MoveEntryAsync(_voicemailId, voiceFolder);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		///     Try to update voice mail information.
		/// </summary>
		/// <returns> True or false. </returns>
		private async Task<bool> TryUpdateVoiceMailInfoAsync()
		{
			if (!_requireVoicePlayerViewModel.TryGetVoiceMailInfo(out var voiceMailId, //
				    out var callerId,
				    out var uciVoiceFolder,
				    out var isRecordedCall))
			{
				return false;
			}

			// The host may not know the folder; it is looked up by id and timestamp (passed as
			// callerId). A null result blocks later moves.
			if (uciVoiceFolder == null)
			{
				uciVoiceFolder = await _uciVoicemailListService.GetVoiceMailFolderAsync( //
					voiceMailId,
					callerId);
			}

			// Fields change only after the lookup succeeds, so a throwing lookup leaves the
			// previous selection.
			_voicemailId = voiceMailId;
			_isRecordedCall = isRecordedCall;
			_currentUciVoicemailFolder = uciVoiceFolder;
			return true;
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Guards against disposing the subscriptions and commands twice.
			if (!disposed)
			{
				if (disposing)
				{
					_currentTimeSubscribe?.Dispose();
					_isPlayingSubscribe?.Dispose();
					_totalTimeSubscribe?.Dispose();
					_remainingTime?.Dispose();
					_playVoiceMoveSubscribe?.Dispose();
					CommandPlayVoice?.Dispose();
					CommandPauseVoice?.Dispose();
					CommandChangeVoiceTimePosition?.Dispose();
				}

				disposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
