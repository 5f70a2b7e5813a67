/*
 * Puts the application icon in the Windows notification area, with a Show/Quit context menu and
 * double-click to bring the main window back, and shows balloon notifications through that icon.
 * The constructor loads the colored icon from the running assembly, builds the tray, and shows an
 * info balloon whenever the launcher status stream reports Started. UpdateIcon switches between
 * the colored and gray icons. All Show*Notification methods go through one private method that
 * drops empty messages and exact repeats. Dispose is tied to application exit and releases the
 * subscription, icons and tray icon once.
 */
using System.Drawing;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Forms;
using Splat;
using CYTEREN.Domain.Models.Various.Neon;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Services.Trays;
using CYTEREN.UI.Various;

using WinFormsApp = System.Windows.Application;
using WinFormsToolTipIcon = System.Windows.Forms.ToolTipIcon;

namespace CYTEREN.UI.Services;

public sealed class TrayService : ITrayService, IDisposable
{
    private bool _disposed;
    /// <summary>
    /// Stays null when no launcher service is resolved, which is why Dispose uses ?. on it.
    /// </summary>
    private readonly IDisposable _showInfoNotificationSubscribe;
    private NotifyIcon _trayIcon;
    private Icon _brandingIcon;
    private Icon _brandingIconGray;
    private string _trayTitle;

    /// <summary>
    /// Starts empty, and empty messages are never shown, so the first non-empty message always
    /// passes the repeat check.
    /// </summary>
    private string _lastNotificationMessage = string.Empty;

    public TrayService(INeonService neonService = null)
    {
        neonService ??= Locator.Current.GetService<INeonService>();

        _brandingIcon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
        CreateTray();

        // The ?. means no subscription is made when neither the parameter nor the service locator
        // supplies a launcher service.
        _showInfoNotificationSubscribe = neonService?
            .NeonLauncherStatusChanged
            .Where(neonStatus => neonStatus == NeonLauncherStatus.Started)
            .Subscribe(_ => ShowInfoNotification(LocalizationResource.BalloonMessageLaunchingNeonApp));
    }

    public void ShowInfoNotification(string notificationMessage)
    {
        ShowNotification(notificationMessage, WinFormsToolTipIcon.Info);
    }

    public void ShowWarnNotification(string notificationMessage)
    {
        ShowNotification(notificationMessage, WinFormsToolTipIcon.Warning);
    }

    public void ShowErrorNotification(string notificationMessage)
    {
        ShowNotification(notificationMessage, WinFormsToolTipIcon.Error);
    }

    public void UpdateIcon(bool isUciConnected)
    {
        _trayIcon.Icon = isUciConnected ? _brandingIcon : _brandingIconGray;
    }

    private void CreateTray()
    {
        _trayTitle = string.Empty;
        _brandingIconGray = GetIconGray();

        _trayIcon = new NotifyIcon
        {
            Icon = _brandingIcon,
            Text = _trayTitle,
            ContextMenuStrip = CreateContextMenu(),
            Visible = true
        };
        _trayIcon.MouseDoubleClick += OnNotifyIconDoubleClicked;

        // Ties cleanup to application shutdown so the icon leaves the tray; the _disposed flag
        // makes a later explicit Dispose do nothing.
        WinFormsApp.Current.Exit += (_, _) => Dispose();
    }

    /// <summary>
    /// Returns null rather than an icon when either the resource URI or its stream is missing; the
    /// stream is closed once the Icon has been built from it.
    /// </summary>
    private static Icon GetIconGray()
    {
        Uri iconUri = ImageManager.GetIconUri("brandingGray.ico");

        if (iconUri == null)
        {
            return null;
        }

        Stream stream = WinFormsApp.GetContentStream(iconUri)?.Stream;

        if (stream == null)
        {
            return null;
        }

        using (stream)
        {
            return new Icon(stream);
        }
    }

    private ContextMenuStrip CreateContextMenu()
    {
        var contextMenu = new ContextMenuStrip();
        contextMenu.Items.Add(LocalizationResource.CommonShow, null, OnShowClicked);
        contextMenu.Items.Add(LocalizationResource.CommonQuit, null, OnQuitClicked);

        return contextMenu;
    }

    private static void OnNotifyIconDoubleClicked(object sender, EventArgs e)
    {
        WindowHelper.ReactivateMainWindow();
    }

    private static void OnShowClicked(object sender, EventArgs e)
    {
        WindowHelper.ReactivateMainWindow();
    }

    private static void OnQuitClicked(object sender, EventArgs e)
    {
        WindowHelper.MainWindow?.Close();
    }

    private void ShowNotification(string notificationMessage, WinFormsToolTipIcon toolTipIcon)
    {
        if (string.IsNullOrEmpty(notificationMessage))
        {
            return;
        }

        // Only the text is compared, not the icon kind, so the same text sent first as info and
        // then as error shows once.
        if (_lastNotificationMessage.Equals(notificationMessage))
        {
            return;
        }

        // 5000 ms is the requested display time; the tray title is empty, so the balloon has no
        // heading.
        _trayIcon.ShowBalloonTip(5000, _trayTitle, notificationMessage, toolTipIcon);

        _lastNotificationMessage = notificationMessage;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _showInfoNotificationSubscribe?.Dispose();

        _trayIcon.MouseDoubleClick -= OnNotifyIconDoubleClicked;

        _brandingIcon?.Dispose();
        _brandingIconGray?.Dispose();
        _trayIcon?.Dispose();

        _brandingIcon = null;
        _brandingIconGray = null;
        _trayIcon = null;

        _disposed = true;
    }
}
