/*
 * Drives a widget that lists audio records and plays the selected one. Three constructor pipelines
 * share one CompositeDisposable: the current filter view model's FilterChanged stream triggers
 * reloads, the service's record set is name-resolved, wrapped in row view models and bound for the
 * UI, and contact updates re-resolve names on the records already loaded. Filter reloads and
 * contact re-resolution start only after the first activation.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.AudioRecord;
using CYTEREN.Domain.Services.AudioRecord.Models;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.AudioRecords.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.AudioRecords
{
	public class AudioRecordsViewModel : WidgetViewModel, IContentFilter<AudioRecordsFilterViewModel>, IRequireAudioPlayerViewModel
	{
		private readonly IAudioRecordService _audioRecordService;
		private readonly IContactResolverService _contactResolverService;

		private bool _disposed;

		#region AttachableInfo

		/// <summary>
		/// Static widget metadata that hides the base AttachableInfo; sizes are in the workspace's
		/// grid units.
		/// </summary>
		public static new AttachableInfo AttachableInfo { get; } = new()
		{
			Title = LocalizationResource.CommonMonitorList,
			IconName = "record.svg",
			ImageCategory = ImageCategory.Common,
			WorkspaceFrameContentType = WorkspaceFrameContentType.AudioRecords,
			AttachableGroup = AttachableGroup.Telephony,
			AttachableType = UI.Controls.AttachableType.Normal,
			WorkspaceFrameContentFilterType = typeof(Models.Workspace.Filter.AudioRecordsWorkspaceFrameContentFilter),
			WorkspaceFrameContentInfoType = null,
			DefaultHeight = 6,
			DefaultWidth = 4,
			MinimalHeight = 3,
			MinimalWidth = 2
		};

		#endregion

		public AudioRecordsViewModel(IAudioRecordService? audioRecordService = null, IContactResolverService? contactResolverService = null, IScheduler? scheduler = null)
		{
			Tracking.TrackMetrics("WidgetType", "MonitorList");
			// Services not passed in are taken from the Splat locator.
			_audioRecordService = audioRecordService ?? Locator.Current.GetService<IAudioRecordService>();
			_contactResolverService = contactResolverService ?? Locator.Current.GetService<IContactResolverService>();
			AudioPlayerViewModel = new AudioPlayerViewModel(this);
			// ActivatedOnce re-emits a filter view model set before activation. Switch follows
			// only the newest one's FilterChanged, SkipUntil drops filters sent before activation,
			// and a 75 ms throttle collapses bursts into one reload.
			this.WhenAnyValue(vm => vm.FilterViewModel)
				.Merge(ActivatedOnce.Select(_ => FilterViewModel))
				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.WhereNotNull()
				.Select(filterViewModel => filterViewModel.FilterChanged)
				.Switch()
				.SkipUntil(ActivatedOnce)
				.Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler)
				.Subscribe(ReloadEntries)
				.DisposeWith(_cleanUp);
			// Each record has its name resolved before being wrapped in a row view model.
			// DisposeMany disposes rows removed from the bound collection, and errors are logged.
			_audioRecordService.Connect()
				.TransformAsync(ResolveNumberToNameAsync)
				.Transform(audioRecord => new AudioRecordViewModel(audioRecord, _audioRecordService))
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Bind(out _audioRecords)
				.DisposeMany()
				.SubscribeWithErrorLogging(Logger, "Error in audio records observable pipeline")
				.DisposeWith(_cleanUp);
			// Walks a snapshot of the loaded records, so changes to the service's items during the
			// awaits don't disturb the loop. Descriptions are changed on the existing records,
			// which the rows follow through DescriptionChanged.
			_contactResolverService.ContactsUpdated
				.SkipUntil(ActivatedOnce)
				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.SelectMany(async _ =>
				{
					foreach (OneHubAudioRecord audioRecord in _audioRecordService.Items.ToList())
						await ResolveNumberToNameAsync(audioRecord);
					return Unit.Default;
				})
				.SubscribeWithErrorLogging(Logger, "Error resolving names after contacts updated")
				.DisposeWith(_cleanUp);
			CommandLoadEntries = ReactiveCommand.Create(LoadEntries);
		}

		#region IRequireAudioPlayerViewModel

		public AudioPlayerViewModel AudioPlayerViewModel { get; }

		public bool TryGetAudioFileInfo(out string? id, out DateTime timestamp, out OneHubVoicemailFolder? voiceMailFolder)
		{
			// Requires a selected row, since SelectedEntryViewModel is dereferenced without a
			// check. No voicemail folder applies, and the result is false when the record has no
			// Id.
			OneHubAudioRecord audioRecord = SelectedEntryViewModel!.AudioRecord;
			id = audioRecord.Id;
			timestamp = audioRecord.StartTimestamp;
			voiceMailFolder = null;
			return !string.IsNullOrEmpty(id);
		}

		#endregion

		#region IContentFilter

		ContentFilterViewModel IContentFilter.FilterViewModel
		{
			get => FilterViewModel;
			// The direct cast throws InvalidCastException for any other filter view model type.
			set => FilterViewModel = (AudioRecordsFilterViewModel) value;
		}

		#endregion

		#region Properties

		[Reactive]
		public AudioRecordsFilterViewModel? FilterViewModel { get; set; }

		private readonly ReadOnlyObservableCollection<AudioRecordViewModel> _audioRecords;

		public ReadOnlyObservableCollection<AudioRecordViewModel> AudioRecords => _audioRecords;

		[Reactive]
		public AudioRecordViewModel? SelectedEntryViewModel { get; set; }

		public bool IsRecordedCall => true;

		#endregion

		#region Commands

		public ReactiveCommand<Unit, Unit> CommandLoadEntries { get; }

		#endregion

		/// <summary>
		/// Initialised as a field, so it exists before the constructor body adds subscriptions to
		/// it.
		/// </summary>
		private readonly CompositeDisposable _cleanUp = new();

		#region Protected Methods

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Subscriptions are disposed first so no pipeline reacts while the service,
					// command, player and filter are torn down.
					_cleanUp.Dispose();
					_audioRecordService?.Dispose();
					CommandLoadEntries?.Dispose();
					AudioPlayerViewModel?.Dispose();
					FilterViewModel?.Dispose();
					FilterViewModel = null;
				}
				_disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		private async Task<OneHubAudioRecord> ResolveNumberToNameAsync(OneHubAudioRecord audioRecord)
		{
			// Records whose description already passes HasName skip the lookup.
			if (audioRecord.Description.HasName())
				return audioRecord;
			var number = await _contactResolverService.ResolveNumberToNameAsync(audioRecord.PhoneNumber);
			// An empty lookup result keeps the old description; the same instance is returned
			// either way so the transform keeps the record.
			if (!string.IsNullOrEmpty(number))
				audioRecord.Description = number;
			return audioRecord;
		}

		private void ReloadEntries(AudioRecordFilter? audioRecordFilter)
		{
			_audioRecordService.Load(audioRecordFilter, true);
		}

		private void LoadEntries()
		{
			_audioRecordService.Load();
		}

		#endregion
	}
}
