/*
 * The two ways a dialog can end: closed, or by its primary action.
 */
namespace CYTEREN.UI.Models.Dialogs;

public enum DialogResult
{
    Close,
    Primary
}
