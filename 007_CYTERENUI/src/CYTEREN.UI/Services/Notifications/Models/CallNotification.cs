using System;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Services.Notifications.Models;

/// <summary>
/// Provides access to call notification.
/// </summary>
public class CallNotification : INotification
{
    /// <summary>
    /// The title falls back to the number when the name does not count as a name.
    /// </summary>
    public CallNotification(string name, string number, DateTime timestamp)
    {
        Title = name.HasName()
                    ? name
                    : number;
        Number = number;
        Timestamp = timestamp;
    }

    /// <summary>
    /// A null Id means call notifications are never rejected as duplicates.
    /// </summary>
    public string? Id => null;

    /// <summary>
    /// Gets title to display.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Gets call number.
    /// </summary>
    public string Number { get; }

    /// <summary>
    /// Gets timestamp.
    /// </summary>
    public DateTime Timestamp { get; }
}
