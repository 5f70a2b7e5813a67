/*
 * A double click on the tray icon and a click on Show both reactivate the main window through the
 * window interop service, waiting for it with Await.
 */
namespace CYTEREN.UI.Services.Trays;

using System;
using CYTEREN.Utils;

public sealed partial class TrayService {
    private void OnNotifyIconDoubleClicked(object? sender, System.Windows.Forms.MouseEventArgs e) {
        _windowInteropService.ReactivateMainAsync().Await();
    }

    private void OnShowClicked(object? sender, EventArgs e) {
        _windowInteropService.ReactivateMainAsync().Await();
    }
}
