/*
 * Full or compact window layout, switched through IWindowModeService.SwitchMode.
 */
namespace CYTEREN.UI.Services.Dialogs.Models
{
    public enum WindowMode
    {
        Full,
        Compact
    }
}
