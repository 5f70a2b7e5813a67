/*
 * Minimal notification: an identifier, a title and a timestamp.
 */
using System;

namespace CYTEREN.UI.Services.Notifications.Models
{
    public interface INotification
    {
        string Id { get; }

        string Title { get; }

        DateTime Timestamp { get; }
    }
}
