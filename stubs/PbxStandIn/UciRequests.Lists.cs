// Stand-in for the PBX: the answers to the voicemail, fax and recording (monitor) list requests of one session's
// user. Faxes carry the sent document and its pages (the page objects the PDF holds); a voicemail's audio is silence as
// long as the message, a recording's a second of silence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;
using File = java.io.File;

namespace PbxStandIn
{
    internal sealed partial class UciRequests : UciVoicemailListRequests, UciFaxRequests, UciFaxListRequests, UciMonitorListRequests
    {
        public ListResult getVoicemailList(long endTime, long startTime, string mailboxFilter, VoicemailFolder folder,
            VoicemailListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count) =>
            Page(User.Voicemails.Where(v => (folder == null || v.getFolder() == folder) && (string.IsNullOrEmpty(mailboxFilter) || v.getMailboxId() == mailboxFilter)),
                v => v.getStartTime(), startTime, endTime, orderDirection, startOffset, count);

        public List getMailboxes() => Bean.List(new[] { User.Mailbox });

        public File getVoicemailFile(string id) => SilentWav(Voicemail(id).getId(), Voicemail(id).getDuration());

        public void callVoicemailWithPhone(string id, string phoneId)
        {
            Voicemail(id);
            _state.SetState(_state.PlaceCallToService(User, User.Mailbox.getId()), CallState.CONNECTED);
        }

        public void deleteVoicemailListEntry(string id) => deleteVoicemailListEntries(Bean.List(new[] { id }));

        public void deleteVoicemailListEntries(List ids)
        {
            User.Voicemails.RemoveAll(v => Contains(ids, v.getId()));
            _state.Raise<UciVoicemailListEvents>(User, nameof(UciVoicemailListEvents.deletedVoicemailListEntries), ids);
            _state.RaiseMessageWaiting(User);
        }

        public void moveVoicemailListEntry(string id, VoicemailFolder folder) => moveVoicemailListEntries(Bean.List(new[] { id }), folder);

        public void moveVoicemailListEntries(List ids, VoicemailFolder folder)
        {
            var moved = User.Voicemails.Where(v => Contains(ids, v.getId())).Select(v =>
            {
                v.setFolder(folder);
                var data = new VoicemailListEntryMovedData();
                data.setVoicemailListEntry(v);
                return data;
            });
            _state.Raise<UciVoicemailListEvents>(User, nameof(UciVoicemailListEvents.movedVoicemailListEntries), Bean.List(moved.ToList()));
            _state.RaiseMessageWaiting(User);
        }

        /// <summary>Sends the document to the user of that number: the sender sees it sent, the receiver gets it in its fax list.</summary>
        public string sendFax(string number, string displayNumberId, string coverPage, File document)
        {
            var content = System.IO.File.ReadAllBytes(document.getPath());
            var pages = Regex.Matches(Encoding.Latin1.GetString(content), @"/Type\s*/Page\b").Count;
            var fax = new Fax();
            fax.setId(_state.NextId("fax"));
            fax.setCalledNumber(number);
            fax.setTotalPages(pages);
            fax.setTimestamp(PbxState.Millis(DateTime.UtcNow));
            fax.setState(FaxState.SENDING);
            _state.Raise<UciFaxEvents>(User, nameof(UciFaxEvents.receiveFaxState), fax);
            var receiver = _state.UserByNumber(number);
            fax.setState(receiver is null ? FaxState.NO_ANSWER : FaxState.SENT);
            fax.setSentPages(receiver is null ? 0 : pages);
            _state.Raise<UciFaxEvents>(User, nameof(UciFaxEvents.receiveFaxState), fax);
            if (receiver != null)
            {
                var entry = FaxEntry(fax.getId(), User, receiver, true, FaxFolder.NEW);
                receiver.Faxes.Add(entry);
                _state.FaxDocuments[fax.getId()] = content;
                _state.Raise<UciFaxListEvents>(receiver, nameof(UciFaxListEvents.newFaxListEntry), entry);
                User.Faxes.Add(FaxEntry(fax.getId(), User, receiver, false, FaxFolder.OUTBOX));
            }

            _state.Faxes[fax.getId()] = fax;
            return fax.getId();
        }

        public List getFaxIds() => Bean.List(_state.Faxes.Values.Where(f => f.getState() == FaxState.SENDING).Select(f => f.getId()));

        public Fax getFaxState(string faxId) => _state.Faxes.TryGetValue(faxId, out var fax) ? fax : throw PbxState.NotFound("fax", faxId);

        public ListResult getFaxList(long endTime, long startTime, FaxFolder folder, string groupRestriction,
            FaxListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count) =>
            Page(User.Faxes.Where(f => folder == null || f.getFolder() == folder), f => f.getReceptionTime(), startTime, endTime, orderDirection, startOffset, count);

        public File getFaxFile(string id)
        {
            var entry = User.Faxes.FirstOrDefault(f => f.getId() == id) ?? throw PbxState.NotFound("fax", id);
            return TempFile($"{entry.getId()}.pdf", _state.FaxDocuments.GetValueOrDefault(entry.getId(), Array.Empty<byte>()));
        }

        public void deleteFaxListEntry(string id) => deleteFaxListEntries(Bean.List(new[] { id }));

        public void deleteFaxListEntries(List ids)
        {
            User.Faxes.RemoveAll(f => Contains(ids, f.getId()));
            _state.Raise<UciFaxListEvents>(User, nameof(UciFaxListEvents.deletedFaxListEntries), ids);
        }

        public void moveFaxListEntry(string id, FaxFolder folder) => moveFaxListEntries(Bean.List(new[] { id }), folder);

        public void moveFaxListEntries(List ids, FaxFolder folder)
        {
            var moved = User.Faxes.Where(f => Contains(ids, f.getId())).Select(f =>
            {
                f.setFolder(folder);
                var data = new FaxListEntryMovedData();
                data.setFaxListEntry(f);
                return data;
            });
            _state.Raise<UciFaxListEvents>(User, nameof(UciFaxListEvents.movedFaxListEntries), Bean.List(moved.ToList()));
        }

        public ListResult getMonitorList(long startTime, long endTime, MonitorListEntryProperties orderBy, OrderDirection orderDirection,
            int startOffset, int count) =>
            Page(User.Recordings, r => r.getMonitortimestart(), startTime, endTime, orderDirection, startOffset, count);

        public File getMonitorFile(string id) =>
            SilentWav((User.Recordings.FirstOrDefault(r => r.getId() == id) ?? throw PbxState.NotFound("recording", id)).getId());

        public void deleteMonitorListEntry(string id) => deleteMonitorListEntries(Bean.List(new[] { id }));

        public void deleteMonitorListEntries(List ids)
        {
            User.Recordings.RemoveAll(r => Contains(ids, r.getId()));
            _state.Raise<UciMonitorListEvents>(User, nameof(UciMonitorListEvents.deletedMonitorListEntries), ids);
        }

        private VoicemailListEntry Voicemail(string id) => User.Voicemails.FirstOrDefault(v => v.getId() == id) ?? throw PbxState.NotFound("voicemail", id);

        private FaxListEntry FaxEntry(string id, PbxUser sender, PbxUser receiver, bool incoming, FaxFolder folder)
        {
            var entry = new FaxListEntry();
            entry.setId(id);
            entry.setFolder(folder);
            entry.setIncomingFax(incoming);
            entry.setCallerNumber(sender.Data.Number);
            entry.setCalledNumber(receiver.Data.Number);
            entry.setCallDescription(incoming ? sender.Data.Name : receiver.Data.Name);
            entry.setCallPartnerAccountId((incoming ? sender : receiver).AccountId.ToString());
            entry.setReceptionTime(PbxState.Millis(DateTime.UtcNow));
            return entry;
        }

        /// <summary>Seconds of 8 kHz 16-bit mono silence.</summary>
        private static File SilentWav(string name, int seconds = 1)
        {
            var dataLength = seconds * 16000;
            using var content = new MemoryStream();
            using (var writer = new BinaryWriter(content))
            {
                writer.Write("RIFF"u8.ToArray());
                writer.Write(36 + dataLength);
                writer.Write("WAVEfmt "u8.ToArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data"u8.ToArray());
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }

            return TempFile($"{name}.wav", content.ToArray());
        }

        private static File TempFile(string name, byte[] content)
        {
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pbx-stand-in")).FullName, name);
            System.IO.File.WriteAllBytes(path, content);
            return new File(path);
        }
    }
}
