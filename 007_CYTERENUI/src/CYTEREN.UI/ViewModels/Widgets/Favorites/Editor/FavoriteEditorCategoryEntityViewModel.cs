/*
 * A favorite entry in the editor that belongs to a category. It records the category id and
 * reports its phone number as not editable.
 */
using System.Diagnostics.CodeAnalysis;


namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;


[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
public class FavoriteEditorCategoryEntityViewModel : FavoriteEditorEntityViewModel
{
  public FavoriteEditorCategoryEntityViewModel(FavoriteEditorCategoryViewModel categoryViewModel, string id, string name, string phoneNumber, int position, string categoryId) : base(categoryViewModel, id, name, phoneNumber, position)
  {
    CategoryId = categoryId;
  }

  public string CategoryId { get; }

  public override bool IsPhoneNumberEditable => false;
}
