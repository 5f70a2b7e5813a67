/*
 * Switches the application between a full window and a compact view and announces the current mode
 * to subscribers. SwitchMode records the mode and sends a metric. It then either hides the full
 * window and shows the compact view through the dialog service, or closes the compact view and
 * restores the full window. The full window's state is saved when entering compact mode and
 * restored and cleared when leaving it, so FullWindow must be set before either switch.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels;
using CYTEREN.Utils;
using CYTEREN.Utils.AppBar;
using CYTEREN.Utils.Extensions;
using CYTEREN.Utils.Helper;

namespace CYTEREN.UI.Services.Windows;

public class WindowModeService : IWindowModeService
{
    private readonly IWindowInteropService _windowInteropService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Replays the latest mode to each new subscriber, but nothing is emitted until the first
    /// change.
    /// </summary>
    private readonly ReplaySubject<WindowMode> _windowModeSubject;

    public WindowModeService(IWindowInteropService? windowInteropService = null, IDialogService? dialogService = null)
    {
        _windowInteropService = windowInteropService.EnsureService<IWindowInteropService>();
        _dialogService = dialogService.EnsureService<IDialogService>();
        _windowModeSubject = new ReplaySubject<WindowMode>(1);
    }

    public IObservable<WindowMode> WindowModeChanged => _windowModeSubject.AsObservable();

    public WindowMode WindowMode { get; set; }

    public Window? FullWindow { get; set; }

    public Window? CompactWindow { get; set; }

    public WindowState? WindowStateBeforeCompactMode { get; private set; }

    public void SwitchMode(WindowMode windowMode)
    {
        // Even when the mode is unchanged and nothing is published, the metric is still sent and
        // the switch still runs.
        SetWindowMode(windowMode);

        SolvaRia.Utils.Utils.Tracking.TrackMetrics("SwitchView", windowMode == WindowMode.Compact ? "Compact" : "Full");

        switch (windowMode)
        {
            case WindowMode.Full:
                SwitchToFullMode();
                break;
            case WindowMode.Compact:
                SwitchToCompactMode();
                break;
        }
    }

    public ScreenHelper GetFullWindowScreen()
    {
        return ScreenHelper.FromWindow(FullWindow!);
    }

    private void SwitchToFullMode()
    {
        AppBarHelper.Unregister();

        // The compact view is closed only if the dialog service still has it cached.
        if (_dialogService.TryGetCachedView("CompactViewModel", out _))
        {
            CompactWindow = null;
            _dialogService.Close("CompactViewModel");
        }

        _dialogService.MainWindow = FullWindow;
        // With no saved state, GetValueOrDefault gives Normal, which is the enum's zero value.
        FullWindow!.WindowState = WindowStateBeforeCompactMode.GetValueOrDefault();
        _windowInteropService.ReactivateAsync(FullWindow).Await();
        WindowStateBeforeCompactMode = null;
    }

    private void SwitchToCompactMode()
    {
        // The state is saved before minimizing; otherwise returning to Full mode would restore
        // Minimized.
        WindowStateBeforeCompactMode = FullWindow!.WindowState;
        FullWindow!.WindowState = WindowState.Minimized;
        FullWindow.Hide();
        _dialogService.ShowCustom<CompactViewModel>("CompactViewModel", false, false);
    }

    private void SetWindowMode(WindowMode windowMode)
    {
        if (windowMode == WindowMode)
        {
            return;
        }

        WindowMode = windowMode;
        _windowModeSubject.OnNext(windowMode);
    }
}
