// Stands in for gong-wpf-dragdrop's TypeUtilities: the list behind an ItemsSource (a collection view's source too).
using System.Collections;
using System.ComponentModel;

namespace GongSolutions.Wpf.DragDrop.Utilities;

public static class TypeUtilities
{
    public static IList TryGetList(IEnumerable enumerable) =>
        enumerable is ICollectionView view ? view.SourceCollection as IList : enumerable as IList;
}
