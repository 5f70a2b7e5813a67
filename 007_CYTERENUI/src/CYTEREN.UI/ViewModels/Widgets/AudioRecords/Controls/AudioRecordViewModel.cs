/*
 * Wraps one audio record as a list row, with a description that follows the record's
 * DescriptionChanged stream on the main thread. Its commands open an e-mail draft about the call
 * or ask the service to delete the record by Id.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.AudioRecord;
using CYTEREN.Domain.Services.AudioRecord.Models;
using CYTEREN.Localization;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.AudioRecords.Controls
{
	public class AudioRecordViewModel : ListEntryViewModel
	{
		private readonly IAudioRecordService _audioRecordService;
		private readonly IDisposable _descriptionSubscription;

		#region Construction

		public AudioRecordViewModel(OneHubAudioRecord audioRecord, IAudioRecordService audioRecordService) : base(string.Empty, string.Empty, false)
		{
			_audioRecordService = audioRecordService;
			AudioRecord = audioRecord;
			Description = audioRecord.Description;
			// Held so the subscription to the record's DescriptionChanged stream can be ended on
			// dispose.
			_descriptionSubscription = audioRecord.DescriptionChanged.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(d => Description = d);
			SendCallMemoAsEmailCommand = ReactiveCommand.Create(SendCallMemoAsEmail);
			DeleteEntryCommand = ReactiveCommand.CreateFromTask(DeleteEntryAsync);
		}

		#endregion

		#region Properties

		protected override string? PhoneNumber => AudioRecord?.PhoneNumber;
		public OneHubAudioRecord AudioRecord { get; }

		[Reactive]
		public new string? Description { get; private set; }

		#endregion

		#region Commands

		public ReactiveCommand<Unit, Unit> SendCallMemoAsEmailCommand { get; }
		public ReactiveCommand<Unit, Unit> DeleteEntryCommand { get; }

		#endregion

		#region Private Methods

		private void SendCallMemoAsEmail()
		{
			var phoneNumber = PhoneNumber;
			string? name = Description;
			// HasDistinctPhoneNumber selects the long subject with name, number and date;
			// otherwise only number and date are formatted.
			var hasName = AudioRecord.HasDistinctPhoneNumber;
			var dateString = AudioRecord.StartTimestamp.ToString("f");
			var subjectFormat = hasName
				? LocalizationResource.VoicemailMemoEmailSubjectLong
				: LocalizationResource.VoicemailMemoEmailSubjectShort;
			var subject = hasName
				? string.Format(subjectFormat, name, phoneNumber, dateString)
				: string.Format(subjectFormat, phoneNumber, dateString);
			// No recipient is given, and the subject is also used as the body.
			ProcessUtils.OpenEmail(string.Empty, subject, subject);
		}

		private async Task DeleteEntryAsync()
		{
			await _audioRecordService.DeleteEntryAsync(AudioRecord.Id);
		}

		protected override void Dispose(bool disposing)
		{
			// Called when the parent's DisposeMany removes this row, ending updates from the
			// record.
			if (disposing)
				_descriptionSubscription?.Dispose();
			base.Dispose(disposing);
		}

		#endregion
	}
}
