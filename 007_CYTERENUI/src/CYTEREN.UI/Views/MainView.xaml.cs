#nullable enable
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.ViewModels;
using CYTEREN.Utils;
using CYTEREN.Utils.Helper;

namespace CYTEREN.UI.Views;

public partial class MainView : ReactiveWindow<MainViewModel>, IEnableLogger
{
    private readonly IWindowInteropService _windowInteropService;
    public MainView(IWindowModeService? windowModeService = null, IWindowInteropService? windowInteropService = null, IDialogService? dialogService = null)
    {
        InitializeComponent();

        _windowInteropService = windowInteropService.EnsureService();
        windowModeService = windowModeService.EnsureService();
        dialogService = dialogService.EnsureService();
        windowModeService.FullWindow = this;
        dialogService.MainWindow = this;

        // Every subscription below is tied to activation and is disposed when the view
        // deactivates, so none outlives the window.
        this.WhenActivated(disposable =>
        {
            this.Events().StateChanged
                .Select(_ => WindowState)
                .InvokeCommand(ViewModel, x => x.CommandOnStateChanged)
                .DisposeWith(disposable);

            // A WindowInteropHelper is created on each move so the command gets the current window
            // handle.
            this.Events().LocationChanged
                .Select(_ => new WindowInteropHelper(this))
                .WhereNotNull()
                .InvokeCommand(ViewModel, x => x.CommandOnLocationChanged)
                .DisposeWith(disposable);

            // Bounds, state, RestoreBounds and DPI are captured while the window still exists,
            // because they cannot be read after it closes.
            this.Events().Closing
                .Select(e => new WindowCloseParams
                {
                    EventArgs = e,
                    WindowBounds = new Rect(Left, Top, Width, Height),
                    WindowState = WindowState,
                    RestoreBounds = RestoreBounds,
                    Dpi = this.GetDpi(),
                })
                .InvokeCommand(ViewModel, x => x.CommandOnClosing)
                .DisposeWith(disposable);

            // NOTE: Bindings for the main window
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSwitchToCompactMode, view => view.ButtonSwitchToCompactMode)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FullViewModel, view => view.ContentFullView.ViewModel)
                .DisposeWith(disposable);

            // IsActive flows one way only, from the window to the view model.
            this.WhenAnyValue(x => x.IsActive)
                .BindTo(ViewModel, x => x.IsActive)
                .DisposeWith(disposable);
        });
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // This runs in OnSourceInitialized, where the window handle already exists but the window
        // has not been shown yet. SetWindowPos needs that handle, and placing the window here
        // means it never appears at an old position.
        ValidateAndSetWindowPosition();

        if (this.ViewModel is null)
        {
            return;
        }

        // The HwndSource is only available from this point on. Without a ViewModel no hook is
        // added, and command-line arguments reaching the window are not handled.
        _windowInteropService.AddHwndHook((HwndSource)PresentationSource.FromVisual(this), ViewModel.HandleCommandLineArgs);
    }

    private void ValidateAndSetWindowPosition()
    {
        var windowStateOverride = false;
        if (!ValidateWindowPosition(out var windowLocation, out var windowSize))
        {
            windowStateOverride = true;
            // When validation fails, only the size falls back to the defaults. The location keeps
            // whatever ValidateWindowPosition returned, and the window state is forced to the
            // default.
            ResetWindowPosition(ref windowSize);
        }

        SetWindowPosition(windowLocation, windowSize, windowStateOverride);
    }

    private bool ValidateWindowPosition(out Point windowLocation, out Size windowSize)
    {
        windowLocation = new Point(SettingsManager.Settings.Left, SettingsManager.Settings.Top);
        windowSize = new Size(SettingsManager.Settings.Width, SettingsManager.Settings.Height);

        var screenHelper = ScreenHelper.FromWpfPoint(windowLocation);
        var screenDpi = screenHelper.Dpi;
        var windowDpi = (double)SettingsManager.Settings.Dpi;
        var success = true;
        // A saved DPI of 0 is treated as the 96 DPI baseline.
        if (windowDpi == 0)
        {
            windowDpi = 96d;
        }

        this.Log().Info($"Location {windowLocation} and size {windowSize} before check.");
        // Any DPI difference between the saved value and the target screen rejects the saved
        // bounds, because they were measured in another scale.
        if (Math.Abs(screenDpi - windowDpi) > 0)
        {
            return false;
        }

        var screenWorkingArea = screenHelper.WpfWorkingArea;
        // A location outside the working area snaps to the working area's top-left corner.
        if (!screenWorkingArea.Contains(windowLocation))
        {
            windowLocation = new Point(screenWorkingArea.Left, screenWorkingArea.Top);
        }

        if (windowLocation.X + windowSize.Width > screenWorkingArea.Right)
        {
            // Example: Right 1920, X 1500, width 800 gives a clipped width of 420. The result is 0
            // only when X lies exactly on the right edge, since Contains counts the edges.
            var width = screenWorkingArea.Right - windowLocation.X;
            if (width <= 0)
            {
                this.Log().Info($"Width({width}) is invalid.");
                success = false;
            }
            else
            {
                windowSize.Width = width;
            }
        }

        if (windowLocation.Y + windowSize.Height > screenWorkingArea.Bottom)
        {
            var height = screenWorkingArea.Bottom - windowLocation.Y;
            if (height <= 0)
            {
                this.Log().Info($"Height({height}) is invalid.");
                success = false;
            }
            else
            {
                windowSize.Height = height;
            }
        }

        this.Log().Info($"Location {windowLocation} and size {windowSize} after check.");
        return success;
    }

    /// <summary>
    /// Only the size is reset. The position is left unchanged.
    /// </summary>
    private void ResetWindowPosition(ref Size windowSize)
    {
        windowSize.Width = Settings.DefaultWidth;
        windowSize.Height = Settings.DefaultHeight;
    }

    /// <summary>
    /// Because of inconsistent handling of locations in different DPI scaled screens workaround is applied:
    /// When move from monitor with small resolution to big resolution monitor and window is beyond the borders
    /// the setting with <see cref="Window.Left"/> <see cref="Window.Top"/>  <see cref="Window.Width"/>  <see cref="Window.Height"/>  would be corrected.
    /// So the wrong scaling percentage used.
    /// Example:
    /// Monitor 1 scaling: 100% Monitor 2 scaling 150%
    /// (Scaling desired value with Win regedit)
    /// windowDpi = 96
    /// Position and size are from (0|0) to (960|720)
    /// Switch from Monitor 1 --> 2: no resize of window
    /// Switch from Monitor 2 --> 1: the window would be resized to (320|280) to (960|720) it's 2/3 part of input.
    /// This is cause of usage of Monitor 2 scaling for Monitor 1 window.
    /// Workaround is to use the windows positions and sizes in absolute units
    /// Position and size are from (0|0) to ((960*96/144)| (720*96/144)) = (640|480).
    /// With this the next switch from Monitor 2 --> 1 would be without resize as intended.
    /// When move from Monitor 2 --> 1 to Monitor 2 the window stays as it is.
    /// OK
    /// </summary>
    private void SetWindowPosition(Point windowLocation, Size windowSize, bool overrideWindowState)
    {
        var windowDpi = (double)SettingsManager.Settings.Dpi;
        var screenDpi = this.GetDpi();


        // Non-positive DPI values, from settings or the screen, count as 96 so that the comparison
        // and the scale factor stay valid.
        windowDpi = windowDpi <= 0 ? 96d : windowDpi;
        screenDpi = screenDpi <= 0 ? 96d : screenDpi;
        if (windowDpi < screenDpi)
        {
            // Смена на более высокий DPI - рамка сжимается наверняка!

            // Illustration for normal behavior under Win 11:
            //1. If DPI in settings is being read as 144 (for example, when starting on a monitor with DPI 144),
            //   then the window gets into false(unjustified) scenario (solution in resize how - before the show) 
            //   Additionally - after that - the next actions after this event should be interrupted
            //   AND
            //   Input data for this event SHOULD NOT BE CORRECTED according with these settings
            // 2. In a situation where the user started the application when a monitor with DPI 96 is turned on,
            //   then all the above is not true and the entire change of position and size should occur by Win's own means,
            //   i.e. when I later disable 144 DPI monitor (96 DPI remains), all positions and sizes relatively
            //   remain the same, since the change occurred by a common reason: the size of the window is calculated
            //   relative to DPI 96 
            var windowInteropHelper = new WindowInteropHelper(this);
            // This handle is valid because the method runs from OnSourceInitialized.
            var windowHandle = windowInteropHelper.Handle;

            //========================================================================
            // HERE! An attempt to rebuild values for screen DPI (monitor by WindowDPI)

            var scaleFactor = windowDpi / 96d;

            // The values are converted to physical pixels at the saved DPI. Example: saved 120,
            // screen 144 gives a factor of 1.25, so a width of 800 becomes 1000.
            var left = windowLocation.X * scaleFactor;
            var top = windowLocation.Y * scaleFactor;
            var width = windowSize.Width * scaleFactor;
            var height = windowSize.Height * scaleFactor;

            _ = NativeUtils.SetWindowPos(
                windowHandle,
                IntPtr.Zero,
                (int)Math.Round(left),
                (int)Math.Round(top),
                (int)Math.Round(width),
                (int)Math.Round(height),
                0x0004 | 0x0010   // SWP_NOZORDER | SWP_NOACTIVATE (https://msdn.microsoft.com/en-us/library/windows/desktop/ms633545(v=vs.85).aspx)
            );

            // Current screen DPI property it updates itself

            //========================================================================
        }
        else
        {
            // Equal or higher saved DPI applies the values directly as WPF units.
            Left = windowLocation.X;
            Top = windowLocation.Y;
            Width = windowSize.Width;
            Height = windowSize.Height;
        }

        // StartMinimized takes precedence over both the default state and the saved state.
        WindowState = SettingsManager.Settings.StartMinimized
            ? WindowState.Minimized
            : overrideWindowState
                ? Settings.DefaultWindowState
                : SettingsManager.Settings.WindowState;
    }
}
