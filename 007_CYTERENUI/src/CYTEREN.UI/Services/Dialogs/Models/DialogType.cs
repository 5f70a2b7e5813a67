/*
 * Dialog variants: default, overlapped, close, and overlapped with close.
 */
namespace CYTEREN.UI.Services.Dialogs.Models
{
    public enum DialogType
    {
        Default,
        Overlapped,
        Close,
        OverlappedClose
    }
}
