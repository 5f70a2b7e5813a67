// Stands in for gong-wpf-dragdrop's drag and drop information: what is dragged from where (IDragInfo) and where it is
// dropped (IDropInfo), as the drop handlers of the favorites editor read them.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public interface IDragInfo
{
    IEnumerable SourceCollection { get; }

    UIElement VisualSource { get; }
}

public interface IDropInfo
{
    object Data { get; }

    IDragInfo DragInfo { get; }

    IEnumerable TargetCollection { get; }

    UIElement VisualTarget { get; }

    // The index in TargetCollection before which the data is to be inserted.
    int InsertIndex { get; }

    DragDropEffects Effects { get; set; }
}

public interface IDropTarget
{
    void DragOver(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);
}

internal sealed class DragInfo : IDragInfo
{
    public object SourceItem { get; init; }

    public IEnumerable SourceCollection { get; init; }

    public UIElement VisualSource { get; init; }

    public Point StartPosition { get; init; }
}

/// <summary>
/// Set by its creator; gong's DropInfo computes these from the drag event.
/// </summary>
internal sealed class DropInfo : IDropInfo
{
    public object Data { get; init; }

    public IDragInfo DragInfo { get; init; }

    public IEnumerable TargetCollection { get; init; }

    public UIElement VisualTarget { get; init; }

    public int InsertIndex { get; init; }

    public DragDropEffects Effects { get; set; }
}
