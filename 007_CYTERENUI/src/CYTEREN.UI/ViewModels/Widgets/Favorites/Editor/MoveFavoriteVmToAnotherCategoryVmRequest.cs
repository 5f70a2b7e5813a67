/*
 * Carries a favorite editor view model, a target category id and a settable position for a move.
 * Dispose disposes the carried view model and clears the reference.
 */
using System;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public sealed class MoveFavoriteVmToAnotherCategoryVmRequest(FavoriteEditorEntityViewModel favoriteViewModel, string categoryId) : IDisposable
{
    public FavoriteEditorEntityViewModel FavoriteViewModel { get; private set; } = favoriteViewModel;

    public string CategoryId { get; } = categoryId;
    public int Position { get; set; }

    public void Dispose()
    {
        FavoriteViewModel?.Dispose();
        FavoriteViewModel = null;
    }
}
