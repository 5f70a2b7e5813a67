/*
 * Favorite entry linked to a user. It keeps a UserId beside the base entry's data, and its phone
 * number is not editable.
 */
using CYTEREN.Localization;
using CYTEREN.UI.Helper;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

public class FavoriteEditorUserEntityViewModel : FavoriteEditorEntityViewModel
{
    public string UserId { get; }

    public override bool IsPhoneNumberEditable => false;

    public FavoriteEditorUserEntityViewModel(FavoriteEditorCategoryViewModel categoryViewModel, string id, string name, string phoneNumber, int position, string userId)
        : base(categoryViewModel, id, name, phoneNumber, position)
    {
        UserId = userId;
    }
}
