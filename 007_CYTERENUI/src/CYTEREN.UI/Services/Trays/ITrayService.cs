/*
 * Shows info, warning or error messages through the tray and updates the tray icon from the UCI
 * connection state.
 */
namespace CYTEREN.UI.Services.Trays
{
    public interface ITrayService
    {
        void ShowInfoNotification(string notificationMessage);

        void ShowWarnNotification(string notificationMessage);

        void ShowErrorNotification(string notificationMessage);

        void UpdateIcon(bool isUciConnected);
    }
}
