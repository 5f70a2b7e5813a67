/*
 * Start position for a dialog on the main screen; None is value 0 and the default that
 * IDialogService uses.
 */
namespace CYTEREN.UI.Services.Dialogs.Models
{
    public enum ScreenPosition
    {
        None,
        Center,
        TopLeft
    }
}
