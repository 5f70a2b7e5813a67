/*
 * Puts the application's icon in the Windows notification area and shows balloon notifications
 * from it. The constructor loads the colored icon, builds the tray icon with a Show/Quit context
 * menu, and subscribes to the Neon launcher status so that a launching state raises an info
 * balloon. All three public notification methods go through ShowNotification, which skips empty
 * messages and the same message twice in a row. UpdateIcon switches between colored and gray
 * icons, and Dispose, also hooked to application exit, ends the subscription and releases the
 * icons and the tray icon once.
 */
namespace CYTEREN.UI.Services.Trays;

using System;
using System.Drawing;
using System.Reactive.Linq;
using System.Windows;
using Domain.Services.Neon;
using Domain.Utils;
using NLog;
using Splat;
using CYTEREN.Domain.Models.Various.Neon;
using Various;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;
using SolvaRia.Utils.Utils;
using CYTEREN.Localization;
using Dialogs;
using Windows;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;

public sealed partial class TrayService : ITrayService, IDisposable {
    /// <summary>
    /// Display time passed to ShowBalloonTip, 5000 ms.
    /// </summary>
    private const int BalloonTimeInMilliseconds = 5000;
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Stays null when no INeonService is passed or registered, because the subscription is built
    /// through the ?. operator; Dispose allows for that.
    /// </summary>
    private readonly IDisposable? _showInfoNotificationSubscribe;
    private readonly IDialogService _dialogService;
    private readonly IWindowInteropService _windowInteropService;

    private bool _disposed;
    /// <summary>
    /// Last message actually shown; it starts empty, which never suppresses anything because empty
    /// messages are rejected before the comparison.
    /// </summary>
    private string _lastNotificationMessage = string.Empty;
    private NotifyIcon? _trayIcon;
    private Icon? _brandingIcon;
    private Icon? _brandingIconGray;
    private string? _trayTitle;

    public TrayService(INeonService? neonService = null, IDialogService? dialogService = null, IWindowInteropService? windowInteropService = null) {
        _dialogService = ValidateUtils.EnsureService(dialogService);
        _windowInteropService = ValidateUtils.EnsureService(windowInteropService);

        neonService ??= Splat.Locator.Current.GetService<INeonService>();

        // Must run before CreateTray, because the new NotifyIcon takes _brandingIcon as its first
        // icon.
        _brandingIcon = CreateIcon("branding.ico");

        CreateTray();

        // Only the Launching status raises a balloon; other launcher statuses pass by without
        // effect.
        _showInfoNotificationSubscribe =
            neonService?
                .NeonLauncherStatusChanged
                .Where(neonStatus => neonStatus == NeonLauncherStatus.Launching)
                .Subscribe(_ => {
                    ShowInfoNotification(LocalizationResource.BalloonMessageLaunchingNeonApp);
                });
    }

    public void ShowInfoNotification(string notificationMessage) {
        ShowNotification(notificationMessage, ToolTipIcon.Info);
    }

    public void ShowWarnNotification(string notificationMessage) {
        ShowNotification(notificationMessage, ToolTipIcon.Warning);
    }

    public void ShowErrorNotification(string notificationMessage) {
        ShowNotification(notificationMessage, ToolTipIcon.Error);
    }

    public void UpdateIcon(bool isUciConnected) {
        // True shows the colored icon and false the gray one; either can be null if its file
        // failed to load in CreateIcon.
        _trayIcon!.Icon = isUciConnected ? _brandingIcon : _brandingIconGray;
    }

    private void CreateTray() {
        _trayTitle = string.Empty;

        _brandingIconGray = CreateIcon("brandingGray.ico");

        _trayIcon = new NotifyIcon {
            Icon = _brandingIcon,
            Text = _trayTitle,
            ContextMenuStrip = CreateContextMenu(),
            Visible = true
        };
        _trayIcon.MouseDoubleClick += OnNotifyIconDoubleClicked;
        // Ties cleanup to application exit so the tray icon is removed when the app ends; the
        // _disposed guard makes a later explicit Dispose return at once.
        Application.Current.Exit += (_, _) => Dispose();
    }

    /// <summary>
    /// Logs and returns null on any exception, such as a missing file, so a bad icon does not stop
    /// construction.
    /// </summary>
    private Icon? CreateIcon(string iconName) {
        try {
            return new Icon(ImageManager.GetIconPath(iconName));
        } catch (Exception ex) {
            _logger.Error(ex);
        }
        return null;
    }

    private ContextMenuStrip CreateContextMenu() {
        var contextMenuStrip = new ContextMenuStrip();
        contextMenuStrip.Items.Add(LocalizationResource.CommonShow, null, OnShowClicked);
        contextMenuStrip.Items.Add(LocalizationResource.CommonQuit, null, OnQuitClicked);
        return contextMenuStrip;
    }

    private void OnQuitClicked(object? sender, EventArgs e) {
        // Quit only closes the main window, and does nothing when there is none.
        _dialogService.MainWindow?.Close();
    }

    private void ShowNotification(string notificationMessage, ToolTipIcon toolTipIcon) {
        if (string.IsNullOrEmpty(notificationMessage)) {
            return;
        }
        // Only an immediate repeat is dropped: the sequence "A", "A", "B", "A" shows A, B, A.
        if (_lastNotificationMessage.Equals(notificationMessage)) {
            return;
        }
        _trayIcon!.ShowBalloonTip(BalloonTimeInMilliseconds, _trayTitle, notificationMessage, toolTipIcon);
        // Recorded only after the balloon is shown, so skipped messages never change the
        // comparison.
        _lastNotificationMessage = notificationMessage;
    }

    public void Dispose() {
        if (_disposed) {
            return;
        }
        // Ended first so a Launching event cannot reach ShowNotification while the tray icon is
        // being released.
        _showInfoNotificationSubscribe?.Dispose();
        _trayIcon!.MouseDoubleClick -= OnNotifyIconDoubleClicked;
        _brandingIcon?.Dispose();
        _brandingIconGray?.Dispose();
        _trayIcon?.Dispose();
        _brandingIcon = null;
        _brandingIconGray = null;
        _trayIcon = null;
        // Set last; any later call returns at the top.
        _disposed = true;
    }
}
