/*
 * Modes of the favorites editor: user, category or direct call entries.
 */
namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public enum FavoriteEditorMode
{
    User,
    Category,
    DirectCall
}
