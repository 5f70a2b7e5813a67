/*
 * Builds a voice list entry from one of two UCI record types: a voicemail entry, or a monitor
 * entry delivered for recorded calls. Both constructors wrap all their work in a catch-all, so a
 * failing read leaves the entry only partly filled instead of throwing. Numbers can optionally go
 * through the phone number converter. The folder is exposed through a stream that emits on every
 * assignment.
 */
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.Lists
{
    public class UciVoiceListEntry : ListEntry
    {
        private readonly ISubject<UciVoiceFolder> _folderChanged =
            new ReplaySubject<UciVoiceFolder>(1);

        private UciVoiceFolder _uciVoiceFolder;

        public IObservable<UciVoiceFolder> FolderChanged
        {
            get => _folderChanged.AsObservable();
        }

        /// <summary>
        ///     Call detail record ID from the UCI database.
        /// </summary>
        public string CdrId { get; set; }

        /// <summary>
        /// Unlike the change-checked setters elsewhere, this setter emits on every assignment, even
        /// when the value is unchanged. Both constructors assign it once, so the stream replays the
        /// initial folder to new subscribers.
        /// </summary>
        public UciVoiceFolder UciVoiceFolder
        {
            get => _uciVoiceFolder;
            set
            {
                _uciVoiceFolder = value;
                _folderChanged.OnNext(value);
            }
        }

        public string CallbackNumber { get; set; }

        public string CallDescription { get; set; }

        public string MailboxId { get; set; }

        public string MailboxName { get; set; }

        public bool IsGroupCall { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        ///     Erzeugt den Eintrag aus der UCI-DB-Tabelle VoicemailListEntry bzw. dem c#-Objekt
        ///     <see cref="de.cyteren.integration.uci.java.v30.types.VoicemailListEntry" />
        /// </summary>
        /// <param name="entry">Datenbankobjekt</param>
        /// <param name="phoneNumberConverter"></param>
        internal UciVoiceListEntry(VoicemailListEntry entry, IPhoneNumberConverterService phoneNumberConverter = null)
        {
            try
            {
                Id = entry.getId();
                CdrId = entry.getCdrId();
                GroupId = entry.getGroupId();
                GroupName = string.Empty;
                IsGroupCall = entry.isGroupCall();
                MailboxId = entry.getMailboxId();
                MailboxName = entry.getMailboxName();
                try
                {
                    // The UCI folder's ordinal, its position in its enum, is cast straight to
                    // UciVoiceFolder, so both must list the folders in the same order. An
                    // exception while reading it selects VoicemailInbox.
                    this.UciVoiceFolder = (UciVoiceFolder)entry.getFolder().ordinal();
                }
                catch (Exception)
                {
                    this.UciVoiceFolder = UciVoiceFolder.VoicemailInbox; // fallback
                }
                CallDescription = entry.getCallDescription();
                CallerNumber = entry.getCallerNumber();
                CalledNumber = entry.getCalledNumber();

                CallerJabberId = entry.getCallerJabberId();
                CallerAccountId = entry.getCallPartnerAccountId();

                // Name starts as the call description and is then checked against the number that
                // will be displayed.
                Name = CallDescription;
                // If the phone number converter is not set, we don't know whether the country code should be removed
                // and the normal UCI display name shall be served. Here this is true since we expect that you don't
                // register with your own number in your own country.
                PhoneNumber = phoneNumberConverter != null ?
                    phoneNumberConverter.StripOwnCountryCodeIfConfigured(CallerNumber, PhoneNumberSource.IsUciCallList) :
                    CallerNumber;
                // This compares against the possibly converted number. If the converter changed
                // the number, a description holding the raw number no longer matches and is kept
                // as the name.
                if (Name == PhoneNumber)
                {
                    Name = "---";
                }
                HasName = Name.HasName();

                // Timestamp mirrors StartTime, and Duration is taken from the entry's value in
                // whole seconds.
                StartTime = entry.getStartTime().ConvertUciTimestampWithAdjustment();
                Timestamp = StartTime;
                Duration = TimeSpan.FromSeconds(entry.getDuration());
                FormattedDuration = Duration.TimespanToString();
            }
            catch (Exception)
            {
                // IGNORE
            }
        }

        // UCI protocoll has a bug: it's returning monitor list type instead of voice type wenn recorded voice automatically as monitor list is requested.
        internal UciVoiceListEntry(MonitorListEntry entry, IPhoneNumberConverterService phoneNumberConverter = null)
        {
            try
            {
                Id = entry.getId();
                CdrId = entry.getCdrId();
                // Entries built from monitor records always land in the recorded-calls folder, and
                // the setter emits that folder.
                UciVoiceFolder = UciVoiceFolder.RecordedCalls;

                CallerNumber = phoneNumberConverter != null ?
                    phoneNumberConverter.StripOwnCountryCodeIfConfigured(entry.getCallercallerid(), PhoneNumberSource.IsUciCallList) :
                    entry.getCallercallerid();
                CalledNumber = phoneNumberConverter != null ?
                    phoneNumberConverter.StripOwnCountryCodeIfConfigured(entry.getCalledcallerid(), PhoneNumberSource.IsUciCallList) :
                    entry.getCalledcallerid();
                CallbackNumber = phoneNumberConverter != null ?
                    phoneNumberConverter.StripOwnCountryCodeIfConfigured(entry.getCallbacknumber(), PhoneNumberSource.IsUciCallList) :
                    entry.getCallbacknumber();
                // The callback number, not the caller number, is the number shown for this entry.
                PhoneNumber = CallbackNumber;
                GroupName = string.Empty;

                Name = CallerNumber + " / " + CalledNumber;
                // The name is "caller / called". It counts as a real name only when the callback
                // number differs from both. For example, caller 100, called 200 and callback 100
                // give "100 / 200" with HasName false.
                if (CallerNumber == CallbackNumber || CalledNumber == CallbackNumber)
                {
                    HasName = false;
                }
                else
                {
                    HasName = true;
                }

                StartTime = entry.getMonitortimestart().ConvertUciTimestampWithAdjustment();
                // EndTime is filled only for monitor entries; voicemail entries leave it at its
                // default.
                EndTime = entry.getMonitortimeend().ConvertUciTimestampWithAdjustment();
                Timestamp = StartTime;
                // The raw duration is treated as milliseconds and cut down to whole seconds. For
                // example, 12345 becomes 12, which becomes 12000 ms, or 12 s.
                Duration = TimeSpan.FromMilliseconds((long)(entry.getDuration() / 1000) * 1000);
                FormattedDuration = Duration.TimespanToString();
            }
            catch (Exception)
            {
                // IGNORE
            }
        }
    }
}
