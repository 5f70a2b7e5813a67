/*
 * Turns a voicemail list entry into a notification, keeping the entry's id and time.
 */
using CYTEREN.Domain.Models.Uci.Lists;
using System;
using INotification = CYTEREN.UI.Services.Notifications.Models.INotification;

namespace CYTEREN.UI.Models.Notifications
{
    public class VoicemailNotification : INotification
    {
        public string Title { get; }
        public DateTime Timestamp { get; }
        public string VoicemailId { get; }

        public VoicemailNotification(UciVoiceListEntry uciVoiceListEntry)
        {
            // Uses the caller's name when the entry reports one, otherwise the phone number.
            Title = uciVoiceListEntry.HasName
                    ? uciVoiceListEntry.Name
                    : uciVoiceListEntry.PhoneNumber;
            Timestamp = uciVoiceListEntry.Timestamp;
            VoicemailId = uciVoiceListEntry.Id;
        }
    }
}
