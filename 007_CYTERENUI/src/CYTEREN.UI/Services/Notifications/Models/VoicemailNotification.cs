/*
 * A notification about a new voicemail; the caller supplies its id, title and time, and they never
 * change afterwards.
 */
using System;

namespace CYTEREN.UI.Services.Notifications.Models;

/// <summary>
/// A new voicemail.
/// </summary>
public class VoicemailNotification : INotification
{
    public VoicemailNotification(string id, string title, DateTime timestamp)
    {
        Id = id;
        Title = title;
        Timestamp = timestamp;
    }

    public string Id { get; }

    public string Title { get; }

    public DateTime Timestamp { get; }
}
