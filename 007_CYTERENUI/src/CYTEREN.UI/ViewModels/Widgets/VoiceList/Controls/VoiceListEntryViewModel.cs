/*
 * Wraps one voicemail or recorded-call entry for display in the list and turns the user's actions
 * on it into service calls. Recorded calls go to the monitor list service, and other entries go to
 * the voicemail list service from the base class, or to the UCI voicemail service when that is
 * absent. The entry's folder is read once in the constructor and fixes both the recorded-call flag
 * and which move commands are enabled. The proxy is owned by this instance and is disposed with
 * it.
 */
using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Utils;
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CYTEREN.UI.ViewModels.Widgets.VoiceList.Controls
{
    /// <summary>
    /// The base class receives the entry's Jabber id, its group-call flag and the connection and
    /// voicemail list services, and it reads the phone number through the PhoneNumber override.
    /// </summary>
    public class VoiceListEntryViewModel : ListEntryViewModel
    {
        private readonly IMonitorListService _monitorListService;
        private readonly IUciVoicemailListService _uciVoicemailListService;
        private bool _disposed;

        /// <summary>
        /// Both values are copied from the proxy at construction, so they stay readable after
        /// Dispose has released the proxy.
        /// </summary>
        internal string VoicemailId { get; }
        internal bool IsRecordedCall { get; }
        public VoiceListEntryProxy VoiceListEntryProxy { get; private set; }
        protected override string? PhoneNumber => VoiceListEntryProxy?.PhoneNumber;
        public ReactiveCommand<Unit, Unit> CommandPlayVoicemailWithPhone { get; }
        public ReactiveCommand<Unit, Unit> SendCallMemoAsEmailCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteVoicemailEntryCommand { get; }
        public ReactiveCommand<Unit, Unit> CommandMoveVoicemailToOld { get; }
        public ReactiveCommand<VoicemailFolder?, Unit> CommandMoveVoicemail { get; }

        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// Any service left null is resolved from the Splat locator, so callers and tests can
        /// inject replacements. The voicemail list service is passed on to the base and is read
        /// back through its VoicemailListService property.
        /// </summary>
        public VoiceListEntryViewModel(VoiceListEntryProxy voiceListEntryProxy,
            IUciConnectionService? uciConnectionService = null,
            IVoicemailListService? voicemailListService = null,
            IMonitorListService? monitorListService = null,
            IUciVoicemailListService? uciVoicemailListService = null)
            : base(voiceListEntryProxy.JabberId, voiceListEntryProxy.IsGroupCall, uciConnectionService, voicemailListService)
        {
            VoiceListEntryProxy = voiceListEntryProxy;
            _monitorListService = monitorListService ?? Locator.Current.GetService<IMonitorListService>()!;
            _uciVoicemailListService = uciVoicemailListService ?? Locator.Current.GetService<IUciVoicemailListService>()!;

            VoicemailId = voiceListEntryProxy.Id;
            IsRecordedCall = voiceListEntryProxy.UciVoiceFolder == UciVoiceFolder.RecordedCalls;

            // Observable.Return emits a single value, so each enable state is fixed at
            // construction and does not follow later folder changes of the proxy.
            IObservable<bool> isMoveButtonToInboxEnabled = Observable.Return(voiceListEntryProxy.UciVoiceFolder == UciVoiceFolder.Old);
            IObservable<bool> isMoveButtonToOldEnabled = Observable.Return(voiceListEntryProxy.UciVoiceFolder is UciVoiceFolder.Inbox or UciVoiceFolder.ToDo);

            // Playing on the phone is disabled for recorded calls and allowed for every other
            // folder.
            CommandPlayVoicemailWithPhone = ReactiveCommand.Create(PlayVoicemailWithPhone, Observable.Return(!IsRecordedCall));
            SendCallMemoAsEmailCommand = ReactiveCommand.Create(SendCallMemoAsEmail);

            DeleteVoicemailEntryCommand = ReactiveCommand.CreateFromTask(DeleteVoiceEntryAsync);
            CommandMoveVoicemailToOld = ReactiveCommand.Create(() => MoveVoicemail(null), isMoveButtonToInboxEnabled);
            CommandMoveVoicemail = ReactiveCommand.Create<VoicemailFolder?>(MoveVoicemail, isMoveButtonToOldEnabled);
        }

        private void PlayVoicemailWithPhone()
        {
            _uciVoicemailListService.CallVoicemailWithPhone(VoicemailId, string.Empty);
        }

        private void SendCallMemoAsEmail()
        {
            // A name that only repeats the phone number counts as missing, so the short subject is
            // used and the number does not appear twice.
            bool isNameAvailable = !string.IsNullOrEmpty(VoiceListEntryProxy.Name) && VoiceListEntryProxy.Name != VoiceListEntryProxy.PhoneNumber;
            string dateTime = VoiceListEntryProxy.StartTime.ToString("f");
            string subjectTemplate = isNameAvailable ? LocalizationResource.VoicemailMemoEmailSubjectLong : LocalizationResource.VoicemailMemoEmailSubjectShort;
            // The long template gets name, number and time as arguments 0 to 2, and the short
            // template gets number and time as 0 and 1. For an entry with a distinct name, the
            // name fills slot 0.
            string subject = isNameAvailable ? string.Format(subjectTemplate, VoiceListEntryProxy.Name, VoiceListEntryProxy.PhoneNumber, dateTime) : string.Format(subjectTemplate, VoiceListEntryProxy.PhoneNumber, dateTime);
            // The same subject string is passed as both the second and the third argument, and the
            // first argument is empty.
            ProcessUtils.OpenEmail(string.Empty, subject, subject!);
        }

        /// <summary>
        /// Deletion is routed by entry kind: recorded calls go to the monitor list service and
        /// voicemails go to the base class's voicemail list service.
        /// </summary>
        private async Task DeleteVoiceEntryAsync()
        {
            if (IsRecordedCall)
            {
                await _monitorListService.DeleteEntryAsync(VoiceListEntryProxy.Id);
            }
            else
            {
                await VoicemailListService!.DeleteEntryAsync(VoiceListEntryProxy.Id);
            }
        }
        private void MoveVoicemail(VoicemailFolder? voicemailFolder)
        {
            if (IsRecordedCall)
            {
                return;
            }

            UciVoiceFolder uciVoiceFolder = voicemailFolder switch
            {
                VoicemailFolder.Voicemail => UciVoiceFolder.Inbox,
                VoicemailFolder.Old => UciVoiceFolder.Old,
                VoicemailFolder.RecordedCalls => UciVoiceFolder.RecordedCalls,
                null => UciVoiceFolder.ToDo,
                _ => UciVoiceFolder.Inbox
            };
            // Without a voicemail list service from the base, the move is sent directly to the UCI
            // voicemail service. The returned task is not awaited in either branch.
            if (VoicemailListService == null)
            {
                _uciVoicemailListService.MoveVoiceMailListEntryAsync(VoicemailId, uciVoiceFolder);
            }
            else
            {
                VoicemailListService.MoveEntryAsync(VoicemailId, uciVoiceFolder);
            }
        }

        /// <summary>
        /// The _disposed guard makes repeated calls harmless, and base.Dispose still runs every
        /// time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    SendCallMemoAsEmailCommand?.Dispose();
                    DeleteVoicemailEntryCommand?.Dispose();
                    CommandMoveVoicemailToOld?.Dispose();
                    CommandMoveVoicemail?.Dispose();
                    VoiceListEntryProxy?.Dispose();

                    // After this, the PhoneNumber override yields null because it reads the proxy
                    // with a null-conditional access.
                    VoiceListEntryProxy = null;
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
