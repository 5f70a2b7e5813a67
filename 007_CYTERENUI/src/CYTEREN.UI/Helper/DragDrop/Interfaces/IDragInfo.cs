/*
 * Describes one drag: the source element, item or items, mouse button and start point, plus a
 * settable payload, data format, data object and allowed effects that handlers may replace.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace CYTEREN.UI.Helper.DragDrop.Interfaces
{
    public interface IDragInfo
    {
        DataFormat DataFormat { get; set; }

        object Data { get; set; }

        DragDropEffects Effects { get; set; }

        object DataObject { get; set; }

        MouseButton MouseButton { get; }

        Point DragStartPosition { get; }

        object SourceItem { get; }

        IEnumerable SourceItems { get; }

        UIElement VisualSource { get; }

        UIElement VisualSourceItem { get; }
    }
}
