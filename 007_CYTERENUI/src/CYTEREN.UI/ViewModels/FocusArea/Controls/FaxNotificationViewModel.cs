/*
 * Presents a fax notification with a title, a fax icon and a timestamp, and offers a command that
 * opens the received fax file through ProcessUtils. Opening the fax does not remove the
 * notification.
 */
using System;
using NLog;
using ReactiveUI;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;
namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class FaxNotificationViewModel : NotificationViewModel<FaxNotification>
{
    #region Fields

    private bool _disposed;
    private readonly NLog.Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    #endregion

    #region Properties

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandShowFax { get; }

    #endregion

    #region Ctor

    public FaxNotificationViewModel(FaxNotification faxNotification, INotificationService? notificationService = null) :
        base(faxNotification, notificationService)
    {
        Title = faxNotification.Title;
        ImageUri = ImageManager.GetImageUri("fax.svg", ImageCategory.Faxes);
        Timestamp = faxNotification.Timestamp;
        CommandShowFax = ReactiveCommand.Create(ShowFax);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Any exception from tracking or from opening the file is logged and swallowed. The command
    /// therefore completes normally, and nothing reaches its ThrownExceptions.
    /// </summary>
    private void ShowFax()
    {
        try
        {
            Tracking.TrackMetrics("FocusArea", "ShowFax");
            // Opens the file at the notification's FaxFilePath.
            ProcessUtils.TryOpenProcess(Notification.FaxFilePath);
        }
        catch (System.Exception exception)
        {
            _logger.Error(exception);
        }
    }
    /// <summary>
    /// Disposes the command once; repeated calls only reach the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandShowFax?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
