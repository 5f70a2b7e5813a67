/*
 * Builds a notification for a fax list entry. It is titled with the entry's name, stamped with its
 * time, and carries a file path the caller passes in separately.
 */
using CYTEREN.Domain.Models.Uci.Lists;
using System;
using INotification = CYTEREN.UI.Services.Notifications.Models.INotification;

namespace CYTEREN.UI.Models.Notifications
{
    public class FaxNotification : INotification
    {
        public string Title { get; }
        public DateTime Timestamp { get; }
        public string FaxFilePath { get; }

        public FaxNotification( UciFaxListEntry uciFaxListEntry, string faxFilePath )
        {
            Title = uciFaxListEntry.Name;
            FaxFilePath = faxFilePath;
            Timestamp = uciFaxListEntry.Timestamp;
        }
    }
}
