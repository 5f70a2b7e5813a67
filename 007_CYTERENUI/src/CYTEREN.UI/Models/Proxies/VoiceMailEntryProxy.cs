/*
 * Presents a voicemail entry for display. The folder and name are change-notifying copies kept
 * current by two subscriptions. The number, group details, timestamp, and formatted date, time and
 * duration are computed from the entry on each read. Dispose ends both subscriptions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.Domain.Services.Voicemail.Models;

namespace CYTEREN.UI.Models.Proxies
{
    public class VoiceMailEntryProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;
        private readonly OneHubVoicemailEntry _voicemailEntry;
        private OneHubVoicemailFolder _voicemailFolder;
        private string _name;

        public OneHubVoicemailFolder VoicemailFolder
        {
            get => _voicemailFolder;
            set => SetAndRaise(ref _voicemailFolder, value);
        }

        public string Name
        {
            get => _name;
            set => SetAndRaise(ref _name, value);
        }

        public string Id => _voicemailEntry.Id;

        public string PhoneNumber => _voicemailEntry.RemoteParticipant.Number;

        /// <summary>
        /// The standard "M" and "t" formats produce the culture's month-day pattern and short time
        /// pattern. These derived strings raise no change notification.
        /// </summary>
        public string Date => _voicemailEntry.StartTimestamp.ToString("M");

        public string Time => _voicemailEntry.StartTimestamp.ToString("t");

        /// <summary>
        /// Only the minute and second components are written, so two minutes and five seconds gives
        /// "2m 5s", and any hours are left out.
        /// </summary>
        public string Duration => $"{_voicemailEntry.Duration:m'm'\\ s's'}";

        public string GroupName => _voicemailEntry.GroupName;

        public bool IsGroupCall => _voicemailEntry.IsGroupCall;

        public DateTime Timestamp => _voicemailEntry.StartTimestamp;
        
        public VoiceMailEntryProxy(OneHubVoicemailEntry voicemailEntry)
        {
            _voicemailEntry = voicemailEntry;
            Name = voicemailEntry.Name;
            VoicemailFolder = voicemailEntry.VoicemailFolder;

            // This handler rereads the folder from the entry instead of using the emitted value.
            // It runs on the thread that emits the change.
            var voiceMailFolderRefresher = _voicemailEntry.VoiceMailFolderChanged.Subscribe(_ =>
            {
                VoicemailFolder = voicemailEntry.VoicemailFolder;
            });
            // Name updates are moved onto the ReactiveUI main-thread scheduler before
            // PropertyChanged is raised.
            var nameRefresher = voicemailEntry.NameChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(name =>
            {
                Name = name;
            });

            _cleanUp = Disposable.Create(() =>
            {
                voiceMailFolderRefresher.Dispose();
                nameRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
