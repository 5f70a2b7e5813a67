// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CYTEREN.Utils.Helper;

namespace CYTEREN.Utils.DragDrop;

/// <summary>
/// The picture of a dragged element that follows the mouse while it is dragged (WPF shows none of its own), and
/// whether the place under the mouse takes the drop (set by the drop target; an invalid place shows the "no" cursor).
/// </summary>
public static class DragDropHelper
{
    private static Popup _feedback;

    public static bool IsDragDropValid { get; set; } = true;

    public static void InitializeDragDrop(FrameworkElement element)
    {
        TerminateDragDrop();
        IsDragDropValid = true;
        _feedback = new Popup
        {
            AllowsTransparency = true,
            IsHitTestVisible = false,
            Placement = PlacementMode.Absolute,
            Child = new Border
            {
                Width = element.ActualWidth,
                Height = element.ActualHeight,
                Opacity = 0.7,
                IsHitTestVisible = false,
                Background = new VisualBrush(element)
            }
        };
        MoveDragDropFeedback();
        _feedback.IsOpen = true;
    }

    /// <summary>Moves the picture to the mouse (the mouse position is read from Windows: WPF does not report it while dragging).</summary>
    public static void MoveDragDropFeedback()
    {
        if (_feedback == null || !GetCursorPos(out var position))
        {
            return;
        }

        var source = PresentationSource.FromVisual(_feedback.Child) ?? PresentationSource.CurrentSources.OfType<PresentationSource>().FirstOrDefault();
        var point = source?.CompositionTarget?.TransformFromDevice.Transform(new Point(position.X, position.Y)) ?? new Point(position.X, position.Y);
        _feedback.HorizontalOffset = point.X + 8;
        _feedback.VerticalOffset = point.Y + 8;
    }

    /// <summary>Shows the "no" cursor where the drop is not valid; true if it did (the caller marks the feedback handled).</summary>
    public static bool TryVisualizeInvalidation()
    {
        if (IsDragDropValid)
        {
            return false;
        }

        Mouse.SetCursor(Cursors.No);
        return true;
    }

    public static void TerminateDragDrop(FrameworkElement element = null)
    {
        if (_feedback != null)
        {
            _feedback.IsOpen = false;
            _feedback = null;
        }

        IsDragDropValid = true;
    }

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out ScreenHelper.NativePoint point);
}
