using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ReactiveUI;
using CYTEREN.Utils.Helper;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A window docked to the top edge of a screen: it shrinks to a thin strip when the mouse leaves it (unless a derived
/// window suppresses that) and expands when the mouse comes back; dragged to another place it docks again at the top
/// of the screen it was dropped on.
/// </summary>
public class ReactiveDockWindow<TViewModel> : ReactiveWindow<TViewModel> where TViewModel : class
{
    /// <summary>
    /// A few pixels stay on screen so the mouse can still enter the window and expand it.
    /// </summary>
    private const double ShrunkVisibleHeight = 4;
    private static readonly TimeSpan ShrinkDelay = TimeSpan.FromSeconds(1);

    private readonly DispatcherTimer _shrinkTimer;
    private bool _isDragging;

    public ReactiveDockWindow()
    {
        _shrinkTimer = new DispatcherTimer { Interval = ShrinkDelay };
        // The timer fires only once per start. SuppressShrink is checked at tick time; when it
        // suppresses, the window stays expanded until the next MouseLeave.
        _shrinkTimer.Tick += (_, _) =>
        {
            _shrinkTimer.Stop();
            if (!SuppressShrink())
            {
                Shrink();
            }
        };

        MouseEnter += (_, _) => Expand();
        MouseLeave += (_, _) => ShrinkDelayed();
    }

    public ScreenHelper DockScreen { get; private set; } = ScreenHelper.PrimaryScreen;

    public bool IsShrunk { get; private set; }

    public void Dock(ScreenHelper screen)
    {
        DockScreen = screen ?? ScreenHelper.PrimaryScreen;
        var workingArea = DockScreen.WpfWorkingArea;
        // With a working area starting at 0 and 1920 wide, a 600 wide window gets Left 660.
        Left = workingArea.Left + (workingArea.Width - ActualWidthOrWidth()) / 2;
        Top = workingArea.Top;
        IsShrunk = false;
    }

    public void Expand()
    {
        _shrinkTimer.Stop();
        if (IsShrunk)
        {
            Top = DockScreen.WpfWorkingArea.Top;
            IsShrunk = false;
        }
    }

    /// <summary>
    /// Restarting makes the delay count from the last time the mouse left.
    /// </summary>
    public void ShrinkDelayed()
    {
        _shrinkTimer.Stop();
        _shrinkTimer.Start();
    }

    /// <summary>True while the window must stay expanded; derived windows add their own reasons.</summary>
    protected virtual bool SuppressShrink() => _isDragging || IsMouseOver || IsKeyboardFocusWithin;

    protected void DragAndSnap()
    {
        // DragMove throws unless the left button is pressed.
        if (Mouse.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        // The flag keeps the window from shrinking during the drag. DragMove returns only after
        // the button is released, so the dock happens at the drop.
        _isDragging = true;
        Expand();
        DragMove();
        DropAndDock();
    }

    protected void DropAndDock()
    {
        // Repeated calls dock only once per drag.
        if (!_isDragging)
        {
            return;
        }

        _isDragging = false;
        // The window docks to the screen that holds its center.
        var center = new Point(Left + ActualWidthOrWidth() / 2, Top + ActualHeight / 2);
        Dock(ScreenHelper.FromWpfPoint(center));
    }

    protected void DestroySnap()
    {
        _shrinkTimer.Stop();
        _isDragging = false;
    }

    private void Shrink()
    {
        // With the working area's top at 0 and a window 100 high, Top becomes -96, leaving 4 px
        // visible.
        Top = DockScreen.WpfWorkingArea.Top - ActualHeight + ShrunkVisibleHeight;
        IsShrunk = true;
    }

    /// <summary>
    /// ActualWidth is 0 before layout, and Width is NaN when unset, which counts as 0.
    /// </summary>
    private double ActualWidthOrWidth() => ActualWidth > 0 ? ActualWidth : double.IsNaN(Width) ? 0 : Width;
}
