// Stands in for gong-wpf-dragdrop's DropTargetHighlightAdorner: the adorner that marks the drop target under the mouse
// with a highlighted frame (callers name its type as the adorner a drop target shows).
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop;

public class DropTargetHighlightAdorner : Adorner
{
    public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
    {
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        var brush = SystemColors.HighlightBrush;
        var pen = new Pen(brush, 2);
        var fill = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.2 };

        drawingContext.DrawRectangle(fill, pen, new Rect(AdornedElement.RenderSize));
    }
}
