/*
 * Wraps a voicemail list entry so its folder can be bound. UciVoiceFolder is refreshed from the
 * entry each time the entry's FolderChanged stream emits. The other members read the entry
 * directly on every access and raise no change notifications. Dispose ends the single
 * subscription.
 */
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Lists;
using System;
using System.Reactive;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Models.Proxies
{
    public class VoiceListEntryProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;
        private readonly UciVoiceListEntry _uciVoiceListEntry;
        private UciVoiceFolder _uciVoiceFolder;


        /// <summary>
        /// When FolderChanged emits, the emitted value is ignored and this setter receives the
        /// entry's UciVoiceFolder as it stands at that moment. SetAndRaise notifies only if the
        /// folder differs.
        /// </summary>
        public UciVoiceFolder UciVoiceFolder
        {
            get => _uciVoiceFolder;
            set => SetAndRaise(ref _uciVoiceFolder, value);
        }


        // -------------------

        public string Id => _uciVoiceListEntry.Id;

        public string Name => _uciVoiceListEntry.Name;

        public string PhoneNumber => _uciVoiceListEntry.PhoneNumber;

        /// <summary>
        /// Exposes the entry's CallerJabberId under the name JabberId.
        /// </summary>
        public string JabberId => _uciVoiceListEntry.CallerJabberId;

        public string GroupName => _uciVoiceListEntry.GroupName;

        public bool IsGroupCall => _uciVoiceListEntry.IsGroupCall;

        public DateTime Timestamp => _uciVoiceListEntry.Timestamp;

        public DateTime StartTime => _uciVoiceListEntry.StartTime;

        public TimeSpan Duration => _uciVoiceListEntry.Duration;

        // -------------------

        public VoiceListEntryProxy( UciVoiceListEntry uciVoiceVoiceListEntry)
        {
            // -----------------------------
            _uciVoiceListEntry = uciVoiceVoiceListEntry;

            // -----------------------------
            var folderRefresher = uciVoiceVoiceListEntry.FolderChanged.Subscribe(_ => UciVoiceFolder = uciVoiceVoiceListEntry.UciVoiceFolder);

            // -----------------------------
            _cleanUp = Disposable.Create(() =>
            {
                folderRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
