using System;
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.UI.Services.Notifications.Models;

/// <summary>
/// Provides access to fax notification.
/// </summary>
public class FaxNotification : INotification
{
    private readonly OneHubFaxEntry _faxEntry;

    public FaxNotification(OneHubFaxEntry faxEntry, string faxFilePath)
    {
        _faxEntry = faxEntry;
        // The path is stored as given, without any check.
        FaxFilePath = faxFilePath;
    }

    /// <summary>
    /// The Id comes from the fax entry, so notifications for the same entry share an Id.
    /// </summary>
    public string Id => _faxEntry.Id;

    /// <summary>
    /// Gets title to display.
    /// </summary>
    public string Title => _faxEntry.RemoteParticipant.Name;

    public DateTime Timestamp => _faxEntry.Timestamp;

    public string FaxFilePath { get; }
}
