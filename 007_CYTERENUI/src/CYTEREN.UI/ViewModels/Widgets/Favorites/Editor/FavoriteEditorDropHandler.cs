/*
 * Handles drops in the favorites editor's category list. When the drag comes from a view whose
 * data context is the editor, each dropped category becomes a position-change request on the
 * editor rather than a direct list move. Drags from any other source are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Collections;
using System.Windows;
using CYTEREN.UI.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor
{
  public class FavoriteEditorDropHandler : DefaultDropHandler
  {
    /// <summary>
    /// Moves the data to the new position.
    /// </summary>
    /// <param name="dropInfo">Information about the drop.</param>
    public override void Drop(IDropInfo dropInfo)
    {
      // Without drag information there is nothing to move.
      if (dropInfo?.DragInfo is null)
      {
        return;
      }

      int insertIndex = GetInsertIndex(dropInfo);

      IList? destinationList = TypeUtilities.TryGetList(dropInfo.TargetCollection);

      List<object> data = ExtractData(dropInfo.Data).OfType<object>().ToList();

      if (destinationList is null)
      {
        return;
      }

      if (dropInfo.DragInfo.VisualSource is FrameworkElement { DataContext: FavoriteEditorViewModel favoriteEditorViewModel })
      {
        // Every dragged item is cast to a category view model.
        foreach (FavoriteEditorCategoryViewModel favoriteEditorCategoryViewModel in data)
        {
          int desiredPosition = favoriteEditorCategoryViewModel.Position;

          // The insert index is 0-based while positions are 1-based. Dropping past the item's own
          // slot lowers the index by one. For example, position 2 dropped at index 3 becomes index
          // 2 and requests position 3, while position 3 dropped at index 0 requests position 1.
          if (insertIndex > desiredPosition - 1)
          {
            insertIndex--;
          }

          favoriteEditorViewModel.OnFavoriteCategoryVmPositionChangeRequested(favoriteEditorCategoryViewModel, insertIndex + 1);
        }
      }
    }
  }
}
