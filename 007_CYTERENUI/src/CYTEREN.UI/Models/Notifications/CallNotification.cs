/*
 * Captures a call participant's name or number, number and connect time for display as a
 * notification.
 */
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using System;
using INotification = CYTEREN.UI.Services.Notifications.Models.INotification;

namespace CYTEREN.UI.Models.Notifications
{
    public class CallNotification : INotification
    {
        public string Title { get; }
        public string Number { get; }
        public DateTime Timestamp { get; }

        public CallNotification(CallParticipant callParticipant)
        {
            // When PeerName is null or empty the number is used, so a participant with no name
            // shows its number both as Title and as Number.
            Title = string.IsNullOrEmpty(callParticipant.PeerName)
                    ? callParticipant.PeerNumber
                    : callParticipant.PeerName;
            Number = callParticipant.PeerNumber;
            Timestamp = callParticipant.ConnectedTimestamp;
        }
    }
}
