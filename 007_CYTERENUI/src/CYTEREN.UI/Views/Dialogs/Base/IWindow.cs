/*
 * Exposes a single flag telling whether a window is closing.
 */
namespace CYTEREN.UI.Views.Dialogs.Base;

public interface IWindow
{
    bool IsClosing { get; }
}
