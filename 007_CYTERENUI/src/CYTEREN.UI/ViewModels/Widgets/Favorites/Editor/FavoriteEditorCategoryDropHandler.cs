/*
 * Handles a drop of a favorite entry in the favorites editor. It finds where the entry should go
 * and checks whether the source and target collections are the same list. If they are, it asks the
 * source category to reorder the entry; if not, it asks the source category to move the entry into
 * the target category. Both requests use a position one greater than the insert index.
 */
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;


namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;


public class FavoriteEditorCategoryDropHandler : DefaultDropHandler
{
  public override void Drop(IDropInfo dropInfo)
  {
    if (dropInfo?.DragInfo is null)
    {
      return;
    }

    var insertIndex = GetInsertIndex(dropInfo);
    var destinationList = TypeUtilities.TryGetList(dropInfo.TargetCollection);
    var fromGroup = ExtractData(dropInfo.Data).OfType<object>().ToList();

    var isSameCategory = false;
    var sourceList = TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
    if (sourceList != null)
    {
      isSameCategory = sourceList == destinationList;
    }

    // This check comes after the same-list comparison, so a missing target list ends the drop
    // without any change.
    if (destinationList == null)
    {
      return;
    }

    var fromCategory = ((FavoriteEditorCategoryViewModel?) ((FrameworkElement?) dropInfo.DragInfo.VisualSource)?.DataContext)!;
    var toCategory = ((FavoriteEditorCategoryViewModel?) ((FrameworkElement?) dropInfo.VisualTarget)?.DataContext)!;

    // Either view model can be null when a visual has no DataContext, because the cast on the line
    // above only silences the compiler.
    if (fromCategory == null || toCategory == null)
    {
      return;
    }

    // Only the first dragged object is handled; any others in a multi-selection are ignored.
    var draggedItem = fromGroup.FirstOrDefault() as FavoriteEditorEntityViewModel;
    if (draggedItem is null)
    {
      return;
    }

    if (isSameCategory)
    {
      var position = draggedItem.Position;
      // Position - 1 is read as the item's zero-based index. For example, an item at Position 2
      // dropped at insert index 4 gives index 3, so position 4 is requested, because the insert
      // index still counted the item in its old place.
      if (insertIndex > position - 1)
      {
        insertIndex--;
      }

      fromCategory.OnFavoriteVmPositionChangeRequested(draggedItem, insertIndex + 1);
    }
    else
    {
      fromCategory.OnFavoriteVmMoveToAnotherGroupVmRequested(new(draggedItem, toCategory.Id) { Position = insertIndex + 1 });
    }
  }
}
