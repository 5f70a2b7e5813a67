// Stands in for gong-wpf-dragdrop's DefaultDropHandler: allows a move onto a list, and on drop moves the dragged
// item to the insert index. Subclasses (the favorites editor's handlers) override Drop and use ExtractData and
// GetInsertIndex.
using System.Collections;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop;

public class DefaultDropHandler : IDropTarget
{
    public virtual void DragOver(IDropInfo dropInfo) =>
        dropInfo.Effects = dropInfo.Data is not null && TypeUtilities.TryGetList(dropInfo.TargetCollection) is not null
            ? DragDropEffects.Move
            : DragDropEffects.None;

    public virtual void Drop(IDropInfo dropInfo)
    {
        var target = TypeUtilities.TryGetList(dropInfo.TargetCollection);
        if (target is null || dropInfo.DragInfo is null)
        {
            return;
        }

        var index = GetInsertIndex(dropInfo);
        var source = TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
        foreach (var item in ExtractData(dropInfo.Data).Cast<object>().ToList())
        {
            var oldIndex = source?.IndexOf(item) ?? -1;
            if (oldIndex >= 0)
            {
                source.RemoveAt(oldIndex);
                if (source == target && oldIndex < index)
                {
                    index--;
                }
            }

            target.Insert(index++, item);
        }
    }

    protected static IEnumerable ExtractData(object data) =>
        data is IEnumerable enumerable and not string ? enumerable : new[] { data };

    protected static int GetInsertIndex(IDropInfo dropInfo) => dropInfo.InsertIndex;
}
